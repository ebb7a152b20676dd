/*
 * Describes the persisted state of a window that shows orders for one account: the column layout
 * of the order list, the account id, login and password strings, and whether orders are placed
 * automatically. DataContract together with DataMember on each of the five properties means a
 * DataContractSerializer writes and reads exactly these values through the property accessors.
 * None of the accessors validates or transforms anything, so each value is stored and returned
 * exactly as it was given.
 */
namespace SyveFen.other
{
    using OBVENO.Common.Xaml;
    using OBVENO.View;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    internal class PammWindowSettings : IStyledWindowSettings
    {
        // Properties
        [DataMember]
        public List<ListViewColumnSettings> OrdersColumns
        {
            get
            {
                return this._ordersColumns;
            }
            set
            {
                // The given list is stored as is, so caller and object share one instance; on a
                // newly constructed object this property stays null until it is set or
                // deserialized.
                this._ordersColumns = value;
            }
        }

        [DataMember]
        public string AccountId
        {
            get
            {
                return this._account;
            }
            set
            {
                this._account = value;
            }
        }

        [DataMember]
        public string Login
        {
            get
            {
                return this._login;
            }
            set
            {
                this._login = value;
            }
        }

        [DataMember]
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
            }
        }

        [DataMember]
        public bool PlaceOrdersAutomatically
        {
            get
            {
                return this._placeOrdersAutomatically;
            }
            set
            {
                this._placeOrdersAutomatically = value;
            }
        }

        // Fields
        private List<ListViewColumnSettings> _ordersColumns;
        private string _account;
        private string _login;
        private string _password;
        private bool _placeOrdersAutomatically;
    }
}
