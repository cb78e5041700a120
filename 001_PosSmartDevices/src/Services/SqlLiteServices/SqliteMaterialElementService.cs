/*
 * Finds the child material of a given parent that is linked to every element in a list. It runs
 * one raw SQL query over MaterialElement joined to Material, then loads the first matching
 * material through the materials service. An empty parent GUID or a null or empty list returns
 * null without querying.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PosSmartDevices.Models.MatSegmentation;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteMaterialElementService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteMaterialElementService : SqlLiteDataService<MaterialElement>
    {
        public Material GetSubItemByParentAndElement(Guid parentMatGuid, List<Guid> elementGuidList)
        {
            if (parentMatGuid == Guid.Empty || elementGuidList == null || elementGuidList.Count == 0)
                return null;

            Material findMaterial = null;
            string query;

            int lastItemIndex = 0;
            StringBuilder sBuilder = new StringBuilder();

            try
            {
                lastItemIndex = elementGuidList.Count - 1;

                sBuilder.Append("me.ElementId in (");

                for (int i = 0; i < elementGuidList.Count; i++)
                {
                    Guid item = elementGuidList[i];
                    sBuilder.AppendFormat(" '{0}' {1} ", item, i < lastItemIndex ? " , " : string.Empty);
                }

                sBuilder.Append(")");
                sBuilder.AppendFormat(" and mt.Parent = '{0}'", parentMatGuid);

                // The WHERE clause keeps only the listed elements, and the HAVING clause requires
                // their count to equal the list size, so only children linked to all of them
                // remain. With elements A and B, a child linked to A, B and C matches (count 2). A
                // child linked to A only has count 1 and does not match.
                query = string.Format("select me.MaterialId from MaterialElement as me inner join Material as mt on (me.MaterialId = mt.GUID) where {0} group by me.MaterialId having count(me.ElementId) = {1} ", sBuilder.ToString(), elementGuidList.Count);

                List<MaterialElement> matggelList = Connection.Query<MaterialElement>(query).ToList();
                if (matggelList != null && matggelList.Count > 0)
                    findMaterial = SqlLiteDataRepository.MaterialsService.GetMaterialByGuid(matggelList[0].MaterialId);
            }
            catch (Exception e)
            {
                throw e;
            }

            return findMaterial;
        }

    }



}
