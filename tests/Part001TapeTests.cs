using System;
using System.Collections.Generic;
using OBVENO.Common;
using OBVENO.Common.Xaml;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using SyveFen.Level2;
using SyveFen.TradingModule;
using Xunit;

namespace Tests.Part001
{
    // The tape, spread/limit tape, tick cluster and all-price windows, their view models and settings hold WPF
    // colours/brushes (PresentationCore) and don't load under Mono; of the market-data windows' own settings
    // only the Level 2 window's load.
    public class Part001TapeTests
    {
        [Fact]
        public void Level2Settings_ReadBackAsTheWorkspaceStoresThem()
        {
            var s = new Level2Settings
            {
                BidColumns = new List<ListViewColumnSettings> { new ListViewColumnSettings { Index = 1, DisplayIndex = 0, Width = 55 } },
                AskColumns = new List<ListViewColumnSettings>(),
                AccountId = "A1", SecurityId = "ES@CME", Qty = 3, Price = 4512.25m, StopPrice = 4500m, Route = "R",
                OrderType = OrderTypes.StopLimit, OrderDirection = OrderDirections.Sell, Tif = TIF.DAY, Layout = "Right"
            };
            // As StyledWindow.Save/Load keep a window's own settings: JSON plus the type's assembly-qualified name.
            Type type = s.GetType();
            var r = (Level2Settings)JSONHelper.Deserialize<IStyledWindowSettings>(JSONHelper.Serialize(s, type), Type.GetType(type.AssemblyQualifiedName));
            Assert.Equal(new object[] { "A1", "ES@CME", 3, 4512.25m, 4500m, "R", OrderTypes.StopLimit, OrderDirections.Sell, TIF.DAY, "Right", 0 },
                new object[] { r.AccountId, r.SecurityId, r.Qty, r.Price, r.StopPrice, r.Route, r.OrderType, r.OrderDirection, r.Tif, r.Layout, r.AskColumns.Count });
            Assert.Equal(new object[] { 1, 0, 55.0 }, new object[] { r.BidColumns[0].Index, r.BidColumns[0].DisplayIndex, r.BidColumns[0].Width });
        }
    }
}
