/*
 * Tracks how a pool of command points, TotalCommand, is split among farm, commercial, development
 * and anti-disaster assignments, plus three independent automatic-action flags. Each of the four
 * assignment setters goes through _adjustCommand. A new value is accepted only if it is
 * non-negative and the increase fits in LeftCommand; any other write is silently ignored.
 * LeftCommand is not stored but recomputed from the four properties on every read, so it always
 * reflects the current split.
 */
using System;

namespace Game.Data
{
    /// <summary>
    /// ダーシャです。
    /// </summary>
    [Serializable]
    public class Attorney
    {
        #region private members

        private int _totalCommand;
        private int _farmCommand;
        private int _commercialCommand;
        private int _developmentCommand;
        private int _antiDisasterCommand;
        private bool _autoCure;
        private bool _autoStudy;
        private bool _autoRecruit;

        #endregion

        #region constructor

        public Attorney(int totalCommand = 3)
        {
            // The constructor writes the backing fields directly rather than through the setters,
            // so _adjustCommand does not check this initial split.
            this._totalCommand = totalCommand;
            // With the default total of 3, farm and commercial each get 3 / 2 = 1 by integer
            // division, leaving 1 point in LeftCommand; anti-disaster keeps its default of 0.
            this._farmCommand = this._totalCommand / 2;
            this._commercialCommand = this._totalCommand / 2;
            this._developmentCommand = 0;
        }

        #endregion

        #region private methods

        private void _adjustCommand(ref int adjustCommand, int adjustValue)
        {
            // adjustValue - adjustCommand is the requested change. Example: total 3, farm 1,
            // commercial 1 gives LeftCommand 1; setting DevelopmentCommand to 2 needs 2 - 0 = 2 >
            // 1 and is dropped, while setting FarmCommand to 2 needs 1 and is accepted, leaving 0.
            // A decrease is a negative change and passes whenever LeftCommand is not below it.
            if (adjustValue >= 0 && adjustValue - adjustCommand <= this.LeftCommand)
            {
                adjustCommand = adjustValue;
            }
        }

        #endregion

        #region public props

        public int TotalCommand
        {
            get { return this._totalCommand; }
            // The setter does not rebalance the assignments, so a total below their sum makes
            // LeftCommand negative; after that only decreases at least as large as the shortfall
            // pass _adjustCommand.
            set { this._totalCommand = value; }
        }

        public int FarmCommand
        {
            get { return this._farmCommand; }
            set { this._adjustCommand(ref this._farmCommand, value); }
        }

        public int CommercialCommand
        {
            get { return this._commercialCommand; }
            set { this._adjustCommand(ref this._commercialCommand, value); }
        }

        public int DevelopmentCommand
        {
            get { return this._developmentCommand; }
            set { this._adjustCommand(ref this._developmentCommand, value); }
        }

        public int AntiDisasterCommand
        {
            get { return this._antiDisasterCommand; }
            set { this._adjustCommand(ref this._antiDisasterCommand, value); }
        }

        public int LeftCommand
        {
            get
            {
                // Reads go through the properties, so the result can be negative when TotalCommand
                // was lowered below the assigned sum.
                return this.TotalCommand - this.FarmCommand
                    - this.CommercialCommand
                    - this.DevelopmentCommand
                    - this.AntiDisasterCommand;
            }
        }

        public bool AutoCure
        {
            get { return this._autoCure; }
            set { this._autoCure = value; }
        }

        public bool AutoStudy
        {
            get { return this._autoStudy; }
            set { this._autoStudy = value; }
        }

        public bool AutoRecruit
        {
            get { return this._autoRecruit; }
            set { this._autoRecruit = value; }
        }

        #endregion
    }
}
