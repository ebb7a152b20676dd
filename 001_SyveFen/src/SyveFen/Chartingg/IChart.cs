/*
 * Declares the operations a chart window offers its callers: caption text, focus, menus,
 * scrolling, templates and settings, and actions on positions and orders. It also exposes an
 * OnClosing event, a disposal flag and the window's top and left coordinates.
 */
using OBVENO.DataFeedsCore;
using System;

namespace SyveFen.Chartingg
{
    public interface IChart
    {
        bool CheckAllowingToOpenPosition(string question);
        /// <summary>
        /// Caption is offered both as a property and through GetCaptionText/SetCaptionText, and
        /// nothing here ties the two together.
        /// </summary>
        string Caption { get; set; }
        string GetCaptionText();
        void SetCaptionText(string value);
        void ClosePosition(OBVENO.DataFeedsCore.Position position);
        void ModifyOrder(OBVENO.DataFeedsCore.Order order, OBVENO.DataFeedsCore.Order newOrder);
        void Recalculate();
        void SetFocus();
        void Init();
        void UpdateMaxScroll(int count, bool isLast);
        void ShowContextMenu(int x, int y);
        void UpdateValueScroll(int value);
        void DisableMenus();
        void EnableMenus();
        bool LinkedModeSelectorVisibility { get; set; }
        bool OnTop { get; set; }
        void ApplyTemplate(ChartTemplate chartTemplate);
        event Action OnClosing;
        ChartTemplate ChartTemplate { get; set; }
        ChartWindowSetting GetSettings();
        /// <summary>
        /// This is read-only here, so callers can check it but cannot set it.
        /// </summary>
        bool isDisposed { get; }
        void Close();
        int TopPosition { get; }
        int LeftPosition { get; }
        void RefreshMyTrades();

    }
}
