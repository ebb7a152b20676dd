using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SyveFen.DrawingObjects;

namespace SyveFen.Chartingg.ChartControl
{
    // Backing fields the decompiled ChartBox parts use but no part declared.
    public partial class ChartBox : PictureBox, INotifyPropertyChanged
    {
        private static Func<DrawingObject, bool> selectedObjectFilter, allObjectFilter, anyObjectFilter;
        private static Action<DrawingObject> selectObjectAction, deselectObjectAction;
        private static Predicate<DrawingObject> removableObjectPredicate;
        private PropertyChangedEventHandler propertyChangedHandler;
        private string _priceString;
        private int _candlesRemoveOffset;
    }
}
