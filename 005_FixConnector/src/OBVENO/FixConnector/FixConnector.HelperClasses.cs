/*
 * Nested helper types carry state from the code that starts a connector operation to the callback
 * that finishes it, such as an order, a process path, or the connector paired with a report.
 */
namespace OBVENO.FixConnector {
    using System;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;

    public partial class FixConnector : BaseLoggerSource, IDataFeedConnector {
        private sealed partial class CollateralState {
            /// <summary>
            /// Marks the state completed and returns a position for the order's portfolio and
            /// security. The flag is true only for a Quik connection trading a FORTS security.
            /// </summary>
            public PositionInfo BuildPositionInfo(Tuple<string, string> key) {
                Completed = true;
                bool isQuikForts = Context.Connector.ConnecionType == FixConnecionType.Quik && Context.Order.Security.IsForts;
                var position = new Position();
                position.Portfolio = Context.Order.Portfolio;
                position.Security = Context.Order.Security;
                return new PositionInfo(position, 0, isQuikForts, true);
            }
        }

        private sealed class OrderLookup {
            public Order Order;

            /// <summary>
            /// Returns the stored order whatever id is passed.
            /// </summary>
            public Order FindOrder(long id) {
                return Order;
            }
        }

        private sealed class ProcessMatcher {
            public string ExpectedPath;

            /// <summary>
            /// Exact, case-sensitive comparison of the full main module path.
            /// </summary>
            public bool IsMatchingProcess(System.Diagnostics.Process process) {
                return process.MainModule.FileName == ExpectedPath;
            }
        }

        private sealed class PositionReportContext {
            public FixConnector Connector;
            public QuickFix.FIX44.PositionReport Report;
        }

        private sealed class ExecutionReportContext {
            public Order Order;
            public FixConnector Connector;
        }
    }
}
