/*
 * Maps a build task type from the settings to a new builder instance; BuildTask calls it once per
 * configured task, so each task gets its own builder.
 */
using System;

using CI.DAL;

namespace CI.Build.Builder
{
    public class BuilderFactory
    {
        public static Builder GetBuilder(BuildTaskTypeEnum type)
        {
            switch (type)
            {
                case BuildTaskTypeEnum.VS2003:
                    return new VS2003Builder();
                case BuildTaskTypeEnum.VS2005:
                    return new VS2005Builder();
                case BuildTaskTypeEnum.VS2008:
                    return new VS2008Builder();
                case BuildTaskTypeEnum.AspNet2_0:
                    return new AspNet2_0Builder();
                case BuildTaskTypeEnum.StaticData:
                    return new StaticDataBuilder();
                case BuildTaskTypeEnum.CustomBuilder:
                    return new CustomBuilder();
                case BuildTaskTypeEnum.NUnit:
                    return new NUnitBuilder();
                case BuildTaskTypeEnum.MSTest:
                    return new MSTestBuilder();
                default:
                    // Any type without a case throws, which stops BuildTask.Build before any
                    // builder runs.
                    throw new ApplicationException(string.Format("Unknown project type {0}. Possible version difference between CISystem and BuildServer", type));
            }
        }
    }
}
