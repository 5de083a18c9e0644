/*
 * Holds one preset tour stop whose speed and pause setters clamp values into fixed ranges and set
 * IsRound when an input was out of range. Zoom speed is kept both as a 0/1 level and as a 3/7 real
 * value, and either zoom setter updates both.
 */
using System;
using System.Linq;

namespace Selnevel.AdminTool.Preset
{
    public class PresetTourMember
    {
        private enum PanTiltSpeedList : int
        {
            Slow = 0,
            Normal = 1,
            Fast = 2
        }
        private enum RealPanTiltSpeedList : int
        {
            Slow = 0,
            Normal = 1,
            Fast = 2
        }
        private enum ZoomSpeedList : int
        {
            Slow = 0,
            Fast = 1
        }
        private enum RealZoomSpeedList : int
        {
            /// <summary>
            /// Only these two values are ever stored in realZoomSpeed.
            /// </summary>
            Slow = 3,
            Fast = 7
        }
        private int panTiltSpeed;
        private int zoomSpeed;
        /// <summary>
        /// Starts at the Slow real value, matching the zoomSpeed default of 0.
        /// </summary>
        private int realZoomSpeed = 3;

        private int pauseTime;

        public string PresetName { get; set; }
        public int PresetNumber { get; set; }

        public string PanTiltSpeedString { get; set; }
        /// <summary>
        /// Values outside 0 to 2 are clamped and set IsRound; e.g. 5 is stored as 2.
        /// </summary>
        public int PanTiltSpeed
        {
            get
            {
                return this.panTiltSpeed;
            }
            set
            {
                if ((value < (int)PanTiltSpeedList.Slow)
                    || ((int)PanTiltSpeedList.Fast < value))
                {
                    this.IsRound = true;
                }
                value = Math.Min(value, (int)PanTiltSpeedList.Fast);
                value = Math.Max(value, (int)PanTiltSpeedList.Slow);
                this.panTiltSpeed = value;
            }
        }
        /// <summary>
        /// Shares storage with PanTiltSpeed, so the high nibble from PresetTourInfo.Parse goes
        /// through the same clamp.
        /// </summary>
        public int RealPanTiltSpeed
        {
            get
            {
                return this.PanTiltSpeed;
            }
            set
            {
                this.PanTiltSpeed = value;
            }
        }

        public string ZoomSpeedString { get; set; }
        /// <summary>
        /// Clamped to 0 or 1 without setting IsRound; 1 maps to real speed 7 and any other result
        /// to 3.
        /// </summary>
        public int ZoomSpeed
        {
            get
            {
                return this.zoomSpeed;
            }
            set
            {
                value = Math.Min(value, (int)ZoomSpeedList.Fast);
                value = Math.Max(value, (int)ZoomSpeedList.Slow);
                this.zoomSpeed = value;
                this.realZoomSpeed = value == (int)ZoomSpeedList.Fast ?
                    (int)RealZoomSpeedList.Fast : (int)RealZoomSpeedList.Slow;
            }
        }
        public int RealZoomSpeed
        {
            get
            {
                return this.realZoomSpeed;
            }
            // Clamped to 3 to 7, with IsRound set only outside that range; an in-range value other
            // than 7, such as 5, is stored as 3 without the flag.
            set
            {
                if ((value < (int)RealZoomSpeedList.Slow)
                    || ((int)RealZoomSpeedList.Fast < value))
                {
                    this.IsRound = true;
                }
                value = Math.Min(value, (int)RealZoomSpeedList.Fast);
                value = Math.Max(value, (int)RealZoomSpeedList.Slow);
                if (value == (int)RealZoomSpeedList.Fast)
                {
                    this.realZoomSpeed = (int)RealZoomSpeedList.Fast;
                    this.zoomSpeed = (int)ZoomSpeedList.Fast;
                }
                else
                {
                    this.realZoomSpeed = (int)RealZoomSpeedList.Slow;
                    this.zoomSpeed = (int)ZoomSpeedList.Slow;
                }
            }
        }

        /// <summary>
        /// Stays true once set: no setter clears it, and only the constructor starts it at false.
        /// </summary>
        public bool IsRound { get; private set; }

        public int PauseTime 
        {
            get
            {
                return this.pauseTime;
            }
            // Clamped to 0 to 120, with IsRound set outside that range, then floored to a multiple
            // of 5: 37 becomes 35 and 130 becomes 120.
            set
            {
                if ((value < 0)
                    || (120 < value))
                {
                    this.IsRound = true;
                }
                value = Math.Min(value, 120);
                value = Math.Max(value, 0);
                this.pauseTime = value / 5 * 5;
            }
        }

        public PresetTourMember()
        {
            this.PresetName = string.Empty;
            // Stays -1 for schedule entries that PresetTourInfo.Parse could not read.
            this.PresetNumber = -1;
            this.IsRound = false;
        }
    }
}
