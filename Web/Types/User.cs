/*
 * Formats a flags combination of user roles as a comma-separated list of localized role names. The
 * object overload returns the None resource for null or non-role input.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Web;

#endregion

namespace Types
{
    public class User
    {
        /// <summary>
        /// Each member is a single bit so roles can be combined; None is zero and holds no bit.
        /// </summary>
        [Flags]
        public enum RolesEnum
        {
            Administrators = 1,
            Managers = 2,
            Developers = 4,
            Testers = 8,
            None = 0
        }


        public static string DisplayRoles(object roles)
        {
            if (roles == null || !(roles is RolesEnum))
            {
                return Resources.Resource.None;
            }

            return DisplayRoles((RolesEnum)roles);
        }

        public static string DisplayRoles(RolesEnum roles)
        {
            List<string> rolesList = new List<string>();

            // Names are added in the fixed order administrator, manager, developer, tester; for
            // example Managers | Testers (10) gives the manager name, then ", ", then the tester
            // name.
            if ((roles & RolesEnum.Administrators) != 0)
            {
                rolesList.Add(Resources.Resource.administrator);
            }
            if ((roles & RolesEnum.Managers) != 0)
            {
                rolesList.Add(Resources.Resource.manager);
            }
            if ((roles & RolesEnum.Developers) != 0)
            {
                rolesList.Add(Resources.Resource.developer);
            }
            if ((roles & RolesEnum.Testers) != 0)
            {
                rolesList.Add(Resources.Resource.tester);
            }
            
            // None, or a value with only unknown bits such as 16, yields an empty string rather
            // than the None resource.
            return string.Join(", ", rolesList.ToArray());
        }
    }
}
