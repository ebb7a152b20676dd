/*
 * Carries one subscription-request message: a long set of on/off flags plus one EntityType value,
 * each tied to a static index field, which the class writes to and reads from the byte form kept
 * by its Message base. The static constructor hands this type to SetFieldIndex once, before any
 * instance is used, and the shown code never assigns the index fields itself. Deserialize lets the
 * base read the buffer first and then copies each indexed value into its property. Serialize runs
 * the base step, stores each property under its index and returns the base's Data buffer. Clear
 * resets the base and then every property.
 */
using System;
using System.Runtime.CompilerServices;
using Garmedex.Types;

namespace Garmedex.Messages
{
    /// <summary>
    /// The wire kind reported for this class is fixed by the Type override at the end. Every flag
    /// below appears in five places: an index field, a property, a Get line, a Set line and a Clear
    /// line. All five must be added or removed together, or the flag silently drops out of one
    /// direction of the round trip.
    /// </summary>
    public class MsgClientSubscribeMsgType : Message
    {
        #region Fields

        /// <summary>
        /// Per-field index slots, one for each property with the same spelling in upper case. They
        /// are static, so every instance shares one mapping, and readonly, so they cannot change
        /// after the static constructor has run. Nothing in the shown code writes them, so their
        /// values come only from what SetFieldIndex does with this type.
        /// </summary>
        protected static readonly int SUBSCRIBE;
        protected static readonly int SYMBOLDATA;
        protected static readonly int INFO;
        protected static readonly int LEVEL1;
        protected static readonly int LEVEL2;
        protected static readonly int TRADE;
        protected static readonly int REQUESTMARKETIMBALANCE;
        protected static readonly int REQUESTMARKETINDICATION;
        protected static readonly int REQUESTSECURITYSTATUS;
        protected static readonly int SUBSCRIBECUSTOMMARKETSORTER;
        protected static readonly int SETTINGS;
        protected static readonly int NEWSTRADEHEADLINEREQUEST;
        protected static readonly int NEWSTRADESTORYREQUEST;
        protected static readonly int OPTIONRESPONSE;
        protected static readonly int NYSEMARKETIMBALANCES;
        protected static readonly int GREEKSLEVEL1;
        protected static readonly int GREEKSTRADE;
        protected static readonly int GREEKSINFO;
        protected static readonly int LOGIN;
        protected static readonly int ORDER;
        protected static readonly int CANCEL;
        protected static readonly int REJECT;
        protected static readonly int EXECUTION;
        protected static readonly int POSITION;
        protected static readonly int ACCOUNT;
        protected static readonly int RISK;
        protected static readonly int TEXT;
        protected static readonly int CANCELREPLACE;
        protected static readonly int ADMINACCESSDATA;
        protected static readonly int RISKPNL;
        protected static readonly int NYSEBOOTHS;
        protected static readonly int TRADEALLOCATION;
        protected static readonly int CHANGECUSTOMER;
        protected static readonly int TRADERDESTINATIONS;
        protected static readonly int RISKDATA;
        protected static readonly int MARKETSORTER;
        protected static readonly int HIGHLOW;
        protected static readonly int CROSSED;
        protected static readonly int MARKETINDICATION;
        protected static readonly int SECURITYSTATUSMSG;
        protected static readonly int CUSTOMMARKETSORTER;
        protected static readonly int NEWSTRADEHEADLINE;
        protected static readonly int NEWSTRADESTORY;
        protected static readonly int NYSEIMBALANCES;
        protected static readonly int CUSTOMMARKETFILTER;
        protected static readonly int TRADEALERT;
        protected static readonly int PING;
        protected static readonly int TIME;
        protected static readonly int BAR;
        protected static readonly int TICKS;
        protected static readonly int TICKSEND;
        protected static readonly int REQUESTBAR;
        protected static readonly int REQUESTTICKS;

        /// <summary>
        /// A second group of index slots, used only by the ClientAssociateHwnd and ClientSettings
        /// flags; both Deserialize and Serialize handle them after RequestTicks.
        /// </summary>
        protected static readonly int CLIENTASSOCIATEHWND;
        protected static readonly int CLIENTSETTINGS;

        /// <summary>
        /// The last two index slots; RISKMSGTYPE is the one slot in this class whose property holds
        /// an EntityType instead of a bool.
        /// </summary>
        protected static readonly int CONTAINER;
        protected static readonly int RISKMSGTYPE;

        /// <summary>
        /// Public property fields that callers set before Serialize and read after Deserialize.
        /// They are fields, not C# properties, which lets Deserialize pass each one by ref to Get.
        /// </summary>
        public Property<bool> Subscribe;
        public Property<bool> SymbolData;
        public Property<bool> Info;
        public Property<bool> Level1;
        public Property<bool> Level2;
        public Property<bool> Trade;
        public Property<bool> RequestMarketImbalance;
        public Property<bool> RequestMarketIndication;
        public Property<bool> RequestSecurityStatus;
        public Property<bool> SubscribeCustomMarketSorter;
        public Property<bool> Settings;
        public Property<bool> NewsTradeHeadlineRequest;
        public Property<bool> NewsTradeStoryRequest;
        public Property<bool> OptionResponse;
        public Property<bool> NyseMarketImbalances;
        public Property<bool> GreeksLevel1;
        public Property<bool> GreeksTrade;
        public Property<bool> GreeksInfo;
        public Property<bool> Login;
        public Property<bool> Order;
        public Property<bool> Cancel;
        public Property<bool> Reject;
        public Property<bool> Execution;
        public Property<bool> Position;
        public Property<bool> Account;
        public Property<bool> Risk;
        public Property<bool> Text;
        public Property<bool> CancelReplace;
        public Property<bool> AdminAccessData;
        public Property<bool> RiskPnL;
        public Property<bool> NYSEBooths;
        public Property<bool> TradeAllocation;
        public Property<bool> ChangeCustomer;
        public Property<bool> TraderDestinations;
        public Property<bool> RiskData;
        public Property<bool> MarketSorter;
        public Property<bool> HighLow;
        public Property<bool> Crossed;
        public Property<bool> MarketIndication;
        public Property<bool> SecurityStatusMsg;
        public Property<bool> CustomMarketSorter;
        public Property<bool> NewsTradeHeadline;
        public Property<bool> NewsTradeStory;
        public Property<bool> NYSEImbalances;
        public Property<bool> CustomMarketFilter;
        public Property<bool> TradeAlert;
        public Property<bool> Ping;
        public Property<bool> Time;
        public Property<bool> Bar;
        public Property<bool> Ticks;
        public Property<bool> TicksEnd;
        public Property<bool> RequestBar;
        public Property<bool> RequestTicks;

        public Property<bool> ClientAssociateHwnd;
        public Property<bool> ClientSettings;

        public Property<bool> Container;
        /// <summary>
        /// Unlike every other property here, this one holds an EntityType, not a bool, so code that
        /// copies or loops over these flags as booleans must treat it separately.
        /// </summary>
        public Property<EntityType> RiskMsgType;

        #endregion

        /// <summary>
        /// The language runs this once, before the first instance is created or any static member
        /// is used, so the index slots are in place before any constructor, Get or Set can read
        /// them.
        /// </summary>
        static MsgClientSubscribeMsgType()
        {
            SetFieldIndex(typeof(MsgClientSubscribeMsgType));
        }

        /// <summary>
        /// Builds an empty message for sending; fill the flags, then call Serialize.
        /// </summary>
        public MsgClientSubscribeMsgType() { }
        
        /// <summary>
        /// Builds a message from a received buffer starting at index; the reading itself is left to
        /// the Message base constructor.
        /// </summary>
        public MsgClientSubscribeMsgType(byte[] data, int index) : base(data, index) { }

        /// <summary>
        /// Reads a received message. The base call must come first because it handles the buffer.
        /// The Get calls that follow then pull each value by its index slot into the matching
        /// property, passed by ref so that Get can assign the field.
        /// </summary>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            // Get calls follow the declaration order of the fields, which makes a missing entry
            // easy to spot against the field list, Serialize and Clear.
            Get(SUBSCRIBE, ref Subscribe);
            Get(SYMBOLDATA, ref SymbolData);
            Get(INFO, ref Info);
            Get(LEVEL1, ref Level1);
            Get(LEVEL2, ref Level2);
            Get(TRADE, ref Trade);
            Get(REQUESTMARKETIMBALANCE, ref RequestMarketImbalance);
            Get(REQUESTMARKETINDICATION, ref RequestMarketIndication);
            Get(REQUESTSECURITYSTATUS, ref RequestSecurityStatus);
            Get(SUBSCRIBECUSTOMMARKETSORTER, ref SubscribeCustomMarketSorter);
            Get(SETTINGS, ref Settings);
            Get(NEWSTRADEHEADLINEREQUEST, ref NewsTradeHeadlineRequest);
            Get(NEWSTRADESTORYREQUEST, ref NewsTradeStoryRequest);
            Get(OPTIONRESPONSE, ref OptionResponse);
            Get(NYSEMARKETIMBALANCES, ref NyseMarketImbalances);
            Get(GREEKSLEVEL1, ref GreeksLevel1);
            Get(GREEKSTRADE, ref GreeksTrade);
            Get(GREEKSINFO, ref GreeksInfo);
            Get(LOGIN, ref Login);
            Get(ORDER, ref Order);
            Get(CANCEL, ref Cancel);
            Get(REJECT, ref Reject);
            Get(EXECUTION, ref Execution);
            Get(POSITION, ref Position);
            Get(ACCOUNT, ref Account);
            Get(RISK, ref Risk);
            Get(TEXT, ref Text);
            Get(CANCELREPLACE, ref CancelReplace);
            Get(ADMINACCESSDATA, ref AdminAccessData);
            Get(RISKPNL, ref RiskPnL);
            Get(NYSEBOOTHS, ref NYSEBooths);
            Get(TRADEALLOCATION, ref TradeAllocation);
            Get(CHANGECUSTOMER, ref ChangeCustomer);
            Get(TRADERDESTINATIONS, ref TraderDestinations);
            Get(RISKDATA, ref RiskData);
            Get(MARKETSORTER, ref MarketSorter);
            Get(HIGHLOW, ref HighLow);
            Get(CROSSED, ref Crossed);
            Get(MARKETINDICATION, ref MarketIndication);
            Get(SECURITYSTATUSMSG, ref SecurityStatusMsg);
            Get(CUSTOMMARKETSORTER, ref CustomMarketSorter);
            Get(NEWSTRADEHEADLINE, ref NewsTradeHeadline);
            Get(NEWSTRADESTORY, ref NewsTradeStory);
            Get(NYSEIMBALANCES, ref NYSEImbalances);
            Get(CUSTOMMARKETFILTER, ref CustomMarketFilter);
            Get(TRADEALERT, ref TradeAlert);
            Get(PING, ref Ping);
            Get(TIME, ref Time);
            Get(BAR, ref Bar);
            Get(TICKS, ref Ticks);
            Get(TICKSEND, ref TicksEnd);
            Get(REQUESTBAR, ref RequestBar);
            Get(REQUESTTICKS, ref RequestTicks);
            // The two client flags and the container fields are read here in one run, while
            // Serialize writes them in separate groups; both ends still cover the same four slots.
            Get(CLIENTASSOCIATEHWND, ref ClientAssociateHwnd);
            Get(CLIENTSETTINGS, ref ClientSettings);
            Get(CONTAINER, ref Container);
            // The only non-boolean value in the message; it reaches RiskMsgType through the same
            // Get path as the flags.
            Get(RISKMSGTYPE, ref RiskMsgType);
        }

        /// <summary>
        /// Produces the outgoing bytes. The base step runs first and its return value is ignored.
        /// Each Set then stores one property under its slot, and the result is the base's Data
        /// buffer as it stands after all the Set calls.
        /// </summary>
        public override byte[] Serialize()
        {
            base.Serialize();

            Set(SUBSCRIBE, Subscribe);
            Set(SYMBOLDATA, SymbolData);
            Set(INFO, Info);
            Set(LEVEL1, Level1);
            Set(LEVEL2, Level2);
            Set(TRADE, Trade);
            Set(REQUESTMARKETIMBALANCE, RequestMarketImbalance);
            Set(REQUESTMARKETINDICATION, RequestMarketIndication);
            Set(REQUESTSECURITYSTATUS, RequestSecurityStatus);
            Set(SUBSCRIBECUSTOMMARKETSORTER, SubscribeCustomMarketSorter);
            Set(SETTINGS, Settings);
            Set(NEWSTRADEHEADLINEREQUEST, NewsTradeHeadlineRequest);
            Set(NEWSTRADESTORYREQUEST, NewsTradeStoryRequest);
            Set(OPTIONRESPONSE, OptionResponse);
            Set(NYSEMARKETIMBALANCES, NyseMarketImbalances);
            Set(GREEKSLEVEL1, GreeksLevel1);
            Set(GREEKSTRADE, GreeksTrade);
            Set(GREEKSINFO, GreeksInfo);
            Set(LOGIN, Login);
            Set(ORDER, Order);
            Set(CANCEL, Cancel);
            Set(REJECT, Reject);
            Set(EXECUTION, Execution);
            Set(POSITION, Position);
            Set(ACCOUNT, Account);
            Set(RISK, Risk);
            Set(TEXT, Text);
            Set(CANCELREPLACE, CancelReplace);
            Set(ADMINACCESSDATA, AdminAccessData);
            Set(RISKPNL, RiskPnL);
            Set(NYSEBOOTHS, NYSEBooths);
            Set(TRADEALLOCATION, TradeAllocation);
            Set(CHANGECUSTOMER, ChangeCustomer);
            Set(TRADERDESTINATIONS, TraderDestinations);
            Set(RISKDATA, RiskData);
            Set(MARKETSORTER, MarketSorter);
            Set(HIGHLOW, HighLow);
            Set(CROSSED, Crossed);
            Set(MARKETINDICATION, MarketIndication);
            Set(SECURITYSTATUSMSG, SecurityStatusMsg);
            Set(CUSTOMMARKETSORTER, CustomMarketSorter);
            Set(NEWSTRADEHEADLINE, NewsTradeHeadline);
            Set(NEWSTRADESTORY, NewsTradeStory);
            Set(NYSEIMBALANCES, NYSEImbalances);
            Set(CUSTOMMARKETFILTER, CustomMarketFilter);
            Set(TRADEALERT, TradeAlert);
            Set(PING, Ping);
            Set(TIME, Time);
            Set(BAR, Bar);
            Set(TICKS, Ticks);
            Set(TICKSEND, TicksEnd);
            Set(REQUESTBAR, RequestBar);
            Set(REQUESTTICKS, RequestTicks);

            Set(CLIENTASSOCIATEHWND, ClientAssociateHwnd);
            Set(CLIENTSETTINGS, ClientSettings);

            Set(CONTAINER, Container);
            Set(RISKMSGTYPE, RiskMsgType);

            // The bytes returned come from the base Data member after every Set has run, which is
            // why all the Set calls must come before this line.
            return Data;
        }

        public override string ToString()
        {
            return @"";
        }

        /// <summary>
        /// Resets the message so the instance can be reused: the base state first, then each
        /// property through its own Clear, including RiskMsgType. A flag added to the class but
        /// left out here would carry its old value into the next use of the instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Subscribe.Clear();
            SymbolData.Clear();
            Info.Clear();
            Level1.Clear();
            Level2.Clear();
            Trade.Clear();
            RequestMarketImbalance.Clear();
            RequestMarketIndication.Clear();
            RequestSecurityStatus.Clear();
            SubscribeCustomMarketSorter.Clear();
            Settings.Clear();
            NewsTradeHeadlineRequest.Clear();
            NewsTradeStoryRequest.Clear();
            OptionResponse.Clear();
            NyseMarketImbalances.Clear();
            GreeksLevel1.Clear();
            GreeksTrade.Clear();
            GreeksInfo.Clear();
            Login.Clear();
            Order.Clear();
            Cancel.Clear();
            Reject.Clear();
            Execution.Clear();
            Position.Clear();
            Account.Clear();
            Risk.Clear();
            Text.Clear();
            CancelReplace.Clear();
            AdminAccessData.Clear();
            RiskPnL.Clear();
            NYSEBooths.Clear();
            TradeAllocation.Clear();
            ChangeCustomer.Clear();
            TraderDestinations.Clear();
            RiskData.Clear();
            MarketSorter.Clear();
            HighLow.Clear();
            Crossed.Clear();
            MarketIndication.Clear();
            SecurityStatusMsg.Clear();
            CustomMarketSorter.Clear();
            NewsTradeHeadline.Clear();
            NewsTradeStory.Clear();
            NYSEImbalances.Clear();
            CustomMarketFilter.Clear();
            TradeAlert.Clear();
            Ping.Clear();
            Time.Clear();
            Bar.Clear();
            Ticks.Clear();
            TicksEnd.Clear();
            RequestBar.Clear();
            RequestTicks.Clear();
            ClientAssociateHwnd.Clear();
            ClientSettings.Clear();
            Container.Clear();
            RiskMsgType.Clear();
        }

        /// <summary>
        /// The message kind this class reports, fixed for every instance regardless of which flags
        /// are set.
        /// </summary>
        public override CS_MESSAGE Type { get { return CS_MESSAGE.BW_CLIENT_SUBCRIBE_MSG_TYPE; } }
    }
}
