using System;

namespace Model
{
    public class SoftwareTypeInfo
    {
        /// <summary>
        /// The library's version as a number: major, minor and build, two digits each (1.2.3 - 10203)
        /// </summary>
        public int ManufUse;

        /// <param name="flag"> The report passes false; the version does not depend on it </param>
        public SoftwareTypeInfo(bool flag)
        {
            Version v = typeof(SoftwareTypeInfo).Assembly.GetName().Version;
            ManufUse = v.Major * 10000 + v.Minor * 100 + v.Build;
        }
    }
}
