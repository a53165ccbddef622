/*
 * Serializable start-page options: three show and close flags that default to true, a free-text
 * MoreDemo value, and two address properties that fall back to built-in defaults when unset.
 */
using System;

namespace License
{
    [Serializable]
    public class StartPageConfig
    {
        public StartPageConfig()
        {
            OpenWhenStart = true;
            OpenWhenCloseProject = true;
            CloseWhenOpenProject = true;
        }

        public bool OpenWhenStart { get; set; }

        public bool OpenWhenCloseProject { get; set; }

        public bool CloseWhenOpenProject { get; set; }

        public string MoreDemo { get; set; }

        private string _VideoAddressConfig;
        public string VideoAddressConfig
        {
            get
            {
                // A null or empty value counts as unset. The default is stored in the field on
                // first read, so later reads and serialization see it.
                if (string.IsNullOrEmpty(_VideoAddressConfig))
                {
                    _VideoAddressConfig = @"http://media.example/video/video.xml";
                }
                return _VideoAddressConfig;
            }
            set { _VideoAddressConfig = value; }
        }

        private string _VideoPlay;
        public string VideoPlay
        {
            get
            {
                // Uses the same lazy default as VideoAddressConfig. Assigning null or empty makes
                // the next read restore the default.
                if (string.IsNullOrEmpty(_VideoPlay))
                {
                    _VideoPlay = @"https://v.qq.com/s/videoplus/1605446599";
                }
                return _VideoPlay;
            }
            set { _VideoPlay = value; }
        }

    }
   
}
