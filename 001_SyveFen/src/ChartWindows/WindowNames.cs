// Windows the main window, chart and DOM call by other names: each name points at the class that is that window.
global using ToolWindow = TimeAndSales.Windows.SpreadTapeWindow;
global using SpreadTapeWindow = TimeAndSales.Windows.SpreadTapeWindow;
global using DialogWindow = TimeAndSales.Windows.AllPriceWindow;
global using AllPriceWindow = TimeAndSales.Windows.AllPriceWindow;
global using ActiveWindow = TimeAndSales.Windows.TradingDomWindow;
global using FloatLayoutWindow = TimeAndSales.Windows.TradingDomWindow;
global using AccountItem = TimeAndSales.Windows.BigTradeTapeWindow;
global using DialogLayoutWindow = TimeAndSales.Windows.BigTradeTapeWindow;
global using SupportWindow = TimeAndSales.Windows.InstrumentWindow;
