/*
 * Holds the sender and target identifiers of one FIX session; the constructor rejects null for
 * either value, but empty strings are accepted.
 */
using System;


namespace OBVENO.FixServer
{
    public class ClientId
    {
        public string SenderId { get; private set; }
        public string TargetId { get; private set; }

        /// <summary>
        /// Инициализирует экземпляр.
        /// </summary>
        /// <param name="senderId">Идентификатор отправителя.</param>
        /// <param name="targetId">Идентификатор получателя.</param>
        public ClientId(string senderId, string targetId)
        {
            if (senderId == null)
                throw new ArgumentNullException("senderId");
            if (targetId == null)
                throw new ArgumentNullException("targetId");

            SenderId = senderId;
            TargetId = targetId;
        }

        public override string ToString()
        {
            // Equals and GetHashCode are not overridden, so the hex prefix is a per-instance hash
            // and two objects with the same pair print different prefixes.
            return string.Format("({0:X}, {1}, {2})", GetHashCode(), SenderId, TargetId);
        }

    }
}
