namespace Ozeki
{
    /// <summary>
    /// Shared settings of the form attributes.
    /// </summary>
    public static class OzA
    {
        /// <summary>
        /// Where a form control's label stands.
        /// </summary>
        public enum LabelPosition
        {
            Left,
            LeftTop,
            Right,
            After,
            AfterLabelBeforeControl,
            Inline
        }
    }
}
