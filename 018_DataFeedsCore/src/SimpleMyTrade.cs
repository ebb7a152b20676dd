/*
 * Carries an own trade as flat values, with the security named by a string rather than held as a
 * Security object. It is marked for binary serialization, which copies every field including
 * auto-property backing fields. It is also marked for data contract serialization, which copies
 * only DataMember members. Every public property is a DataMember, so both formats carry the same
 * data.
 */
using System;
using System.Runtime.Serialization;

namespace OBVENO.DataFeedsCore
{
    [Serializable]
    [DataContract]
    public class SimpleMyTrade
    {
        private string _accountID;
        private string _id;
        private string _exchangeID;
        /// <summary>
        /// Uses OrderDirections like MyTrade, whereas the market Trade class uses TradeDirection.
        /// </summary>
        private OrderDirections _orderDirection;
        private decimal _price;
        private DateTime _time;
        private int _volume;
        private string _security;
        private string _fcmId;
        private string _ibId;

        [DataMember]
        public string AccountID
        {
            get { return _accountID; }
            set { _accountID = value; }
        }

        [DataMember]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string ExchangeID
        {
            get { return _exchangeID; }
            set { _exchangeID = value; }
        }

        [DataMember]
        public OrderDirections OrderDirection
        {
            get { return _orderDirection; }
            set { _orderDirection = value; }
        }

        [DataMember]
        public decimal Price
        {
            get { return _price; }
            set { _price = value; }
        }

        [DataMember]
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        [DataMember]
        public int Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        [DataMember]
        public string Security
        {
            get { return _security; }
            set { _security = value; }
        }

        [DataMember]
        public string FCMId
        {
            get { return _fcmId; }
            set { _fcmId = value; }
        }

        [DataMember]
        public string IbId
        {
            get { return _ibId; }
            set { _ibId = value; }
        }

        /// <summary>
        /// Time, FCMId, IbId and the three trade-report properties are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Id = {0} AccountID = {1} ExchangeID = {2} OrderDirection = {3} Security = {4} Price = {5} Volume = {6}",
                Id, AccountID, ExchangeID, OrderDirection, Security, Price, Volume);
        }

        /// <summary>The program's login, version and whether the trade opens or closes a position (trade report to the data server).</summary>
        [DataMember] public string OBVENOLogin { get; set; }
        [DataMember] public string OBVENOVersion { get; set; }
        /// <summary>
        /// A free string, separate from the SecType enum that Security uses.
        /// </summary>
        [DataMember] public string Type { get; set; }
    }
}
