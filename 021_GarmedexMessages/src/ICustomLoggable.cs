/*
 * Lets a message produce advanced log text, track its direction and fill itself from a DataRow.
 */
using System.Data;

namespace Garmedex.Messages
{
   	public interface ICustomLoggable
    {
        bool UseAdvancedLogging { get; set; }
        string ToAdvString();

        MessageDirection Direction { get; set; }

        void Populate(DataRow row);
    }
}
