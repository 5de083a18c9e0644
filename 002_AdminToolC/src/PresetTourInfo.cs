/*
 * Parses a preset tour from two strings: an auto tour number and a comma-separated schedule of
 * preset entries.
 */
using System;

namespace Selnevel.AdminTool.Preset
{
    public class PresetTourInfo
    {
        public int AutoPresetTour { get; set; }
        public PresetTourMember[] PresetTourSchedule { get; set; }

        /// <summary>
        /// Anything other than exactly two strings returns the defaults, AutoPresetTour 0 and a
        /// null schedule; malformed numbers make the Parse calls throw.
        /// </summary>
        public static PresetTourInfo Parse(string[] informations)
        {
            PresetTourInfo info = new PresetTourInfo();

            if (informations != null && informations.Length == 2)
            {
                if (!string.IsNullOrEmpty(informations[0]))
                {
                    info.AutoPresetTour = int.Parse(informations[0]);
                }

                if (!string.IsNullOrEmpty(informations[1]))
                {
                    string[] presetMemberList = informations[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    if (presetMemberList != null && presetMemberList.Length > 0)
                    {
                        PresetTourMember[] priorities = new PresetTourMember[presetMemberList.Length];

                        for (int i = 0; i < presetMemberList.Length; i++)
                        {
                            priorities[i] = new PresetTourMember();

                            // Each entry has the form number:speed:pause; an entry without exactly
                            // three parts keeps the default member with PresetNumber -1.
                            string[] presetInfo = presetMemberList[i].Split(':');

                            if (presetInfo != null && presetInfo.Length == 3)
                            {
                                priorities[i].PresetNumber = int.Parse(presetInfo[0]);

                                // The speed byte packs pan-tilt speed in the high four bits and
                                // zoom speed in the low four; e.g. 35 gives 35 >> 4 = 2 and
                                // (byte)(35 << 4) >> 4 = 3.
                                priorities[i].RealPanTiltSpeed = byte.Parse(presetInfo[1]) >> 4;

                                priorities[i].RealZoomSpeed = (byte)(byte.Parse(presetInfo[1]) << 4) >> 4;

                                priorities[i].PauseTime = int.Parse(presetInfo[2]);
                            }
                        }
                        info.PresetTourSchedule = priorities;
                    }
                }
            }

            return info;
        }
    }
}
