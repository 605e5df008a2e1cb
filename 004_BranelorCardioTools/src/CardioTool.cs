namespace Branelor.CardioTools
{
    /// <summary>
    /// Abstract class for all computation blocks
    /// </summary>
    public abstract class CardioTool
    {
        #region Fields/Properties

        public abstract void Reset();

        private int chID;     /// <summary>
                               /// Stores the chID to which this unit belongs
                               /// </summary>
        public int ChID
        {
            get { return chID; }
            set { chID = value; }
        }

        private long tick;
        public long Tick
        {
            get { return tick; }
            set { tick = value; }
        }

        /// <summary>
        /// The conversion factor applied to the raw sample values
        /// </summary>
        private long conversionFactor;

        public long ConversionFactor
        {
            get { return conversionFactor; }
            set { conversionFactor = value; }
        }

        #endregion

        public CardioTool()
        {
            this.ChID = -1;
        }
    }
}
