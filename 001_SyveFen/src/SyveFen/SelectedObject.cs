/*
 * Chart areas that can be selected; None is 6, not zero.
 */
namespace SyveFen
{
    public enum SelectedObject
    {
        Chart,
        Panel,
        RightAxis,
        BottomAxis,
        FirstHLine,
        SecondHLine,
        None
    }
}
