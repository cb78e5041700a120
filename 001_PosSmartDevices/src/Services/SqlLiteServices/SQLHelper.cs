/*
 * Builds the body of a SQL IN list from GUIDs, each wrapped in single quotes; a null or empty list
 * yields null rather than an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PosSmartDevices.Services.SqlLiteServices
{
    public static class SQLHelper
    {
        public static string ConvertToInCommaSeprated(List<Guid> guidList)
        {
            if ((guidList == null) || (guidList.Count == 0))
                return null;

            int lastItemIndex = 0;
            StringBuilder sBuilder = new StringBuilder();
            
            lastItemIndex = guidList.Count - 1;

            for (int i = 0; i < guidList.Count; i++)
            {
                Guid item = guidList[i];
                // Only the last index gets no comma, so two GUIDs give 'a' , 'b' with no trailing
                // separator.
                sBuilder.AppendFormat(" '{0}' {1} ", item, i < lastItemIndex ? " , " : string.Empty);
            }

            return sBuilder.ToString();
        }
    }
}
