using System.Runtime.CompilerServices;

// 024 runs on this part's callback handler, alert callbacks, account session and list checks.
[assembly: InternalsVisibleTo("RithmicPlusConnector")]
