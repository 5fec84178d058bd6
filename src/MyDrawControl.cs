namespace CallaFen
{
    /// <summary>
    /// A control that draws the current page of its item into a GDIDC.
    /// </summary>
    public interface MyDrawControl
    {
        void DrawToDC(GDIDC dc);

        /// <summary>
        /// Moves to the next page; returns true when the item has finished.
        /// </summary>
        bool NextPage();
    }
}
