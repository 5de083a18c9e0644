using System;

namespace Selnevel.AdminTool.Preset
{
    public class PresetTourInfo
    {
        public int AutoPresetTour { get; set; }
        public PresetTourMember[] PresetTourSchedule { get; set; }

        public static PresetTourInfo Parse(string[] informations)
        {
            PresetTourInfo info = new PresetTourInfo();

            if (informations != null && informations.Length == 2)
            {
                if (!string.IsNullOrEmpty(informations[0]))
                {
                    int autoPresetTour = 0;
                    autoPresetTour = int.Parse(informations[0]);
                    info.AutoPresetTour = autoPresetTour;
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

                            string[] presetInfo = presetMemberList[i].Split(':');

                            if (presetInfo != null && presetInfo.Length == 3)
                            {
                                int presetNumber = -1;

                                byte panTiltSpeed = 0;
                                byte zoomSpeed = 3;

                                int pauseTime = 0;

                                presetNumber = int.Parse(presetInfo[0]);
                                priorities[i].PresetNumber = presetNumber;

                                panTiltSpeed = byte.Parse(presetInfo[1]);
                                priorities[i].RealPanTiltSpeed = panTiltSpeed >> 4;

                                zoomSpeed = byte.Parse(presetInfo[1]);
                                zoomSpeed = (byte)(zoomSpeed << 4);
                                priorities[i].RealZoomSpeed = zoomSpeed >> 4;

                                pauseTime = int.Parse(presetInfo[2]);
                                priorities[i].PauseTime = pauseTime;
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
