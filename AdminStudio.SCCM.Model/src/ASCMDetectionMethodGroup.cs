/*
 * Stores and rebuilds how a deployment type's detection methods are grouped. Saving walks a tree
 * of DetectionMethodGroupHelper and DetectionMethodHelper objects: each leaf becomes an
 * ASCMDetectionMethod, and each enclosing group marked IsGroup gets a new numeric id, recorded as
 * one ASCMDetectionMethodGroup row per method and enclosing group. Loading works from the flat
 * method list: ProcessDetectionMethodListForOR splits a range at top-level Or connectors and
 * ProcessDetectionMethodListForAND at top-level And connectors, each recursing into the other.
 * FindNextDMIndexWithOperator treats a group as one unit by jumping to its last member. A shared
 * ignore list lets the recursion look inside the group being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using System.Text;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// One membership row: DetectionMethod belongs to group GroupId under DeploymentType. A group
    /// id has no row of its own; a group is only the set of rows sharing that id.
    /// </summary>
    public class ASCMDetectionMethodGroup : XPObject
    {
        private int fGroupId;
        public int GroupId
        {
            get { return fGroupId; }
            set { SetPropertyValue<int>("GroupId", ref fGroupId, value); }
        }
        private ASCMDeploymentType fDeploymentType;
        [Association(@"ASCMDetectionMethodGroupReferencesASCMDeploymentType")]
        public ASCMDeploymentType DeploymentType
        {
            get { return fDeploymentType; }
            set { SetPropertyValue<ASCMDeploymentType>("DeploymentType", ref fDeploymentType, value); }
        }

        private ASCMDetectionMethod fDetectionMethod;
        [Association(@"ASCMDetectionMethodGroupReferencesASCMDetectionMethod")]
        public ASCMDetectionMethod DetectionMethod
        {
            get { return fDetectionMethod; }
            set { SetPropertyValue<ASCMDetectionMethod>("DetectionMethod", ref fDetectionMethod, value); }
        }

        /// <summary>
        /// The collection loads ASCMDetectionMethodGroup objects of the session with no filter and
        /// is read only by GetNewGroupId to stay above ids already present. The open-group stack
        /// starts empty, so top-level methods get no group rows.
        /// </summary>
        public static void CreateDetectionGroup(Session session, ASCMDeploymentType deploymentType, ASCMPackage package, ASCMInstaller installer, DetectionMethodGroupHelper detectionMethodGroupHelper)
        {
            using (XPCollection<ASCMDetectionMethodGroup> detectionMethodGroups = new XPCollection<ASCMDetectionMethodGroup>(session))
            {
                CreateDetectionGroup(session, deploymentType, package, installer, detectionMethodGroupHelper, detectionMethodGroups, new Stack<int>());
            }
        }

        /// <summary>
        /// groups holds the ids of every IsGroup helper enclosing the current position, innermost
        /// on top.
        /// </summary>
        private static void CreateDetectionGroup(Session session, ASCMDeploymentType deploymentType, ASCMPackage package, ASCMInstaller installer, DetectionMethodGroupHelper detectionMethodGroupHelper,
            XPCollection<ASCMDetectionMethodGroup> detectionMethodGroups, Stack<int> groups)
        {
            foreach (object o in detectionMethodGroupHelper.DetectionMethods)
            {
                DetectionMethodHelper detectionHelper = o as DetectionMethodHelper;
                DetectionMethodGroupHelper methodHelper = o as DetectionMethodGroupHelper;
                if (detectionHelper != null)
                {
                    ASCMDetectionMethod method = ASCMDetectionMethod.CreateDetectionMethod(session, package, installer, detectionHelper);
                    // Example: a method in group 2 nested inside group 1 gets rows with ids 2 and
                    // 1.
                    foreach (int groupId in groups)
                    {
                        ASCMDetectionMethodGroup deploymentTypeGroups = new ASCMDetectionMethodGroup(session)
                        {
                            DeploymentType = deploymentType,
                            GroupId = groupId,
                            DetectionMethod = method
                        };
                        method.DetectionMethodGroups.Add(deploymentTypeGroups);
                    }
                }
                else if (methodHelper != null)
                {
                    // Only IsGroup helpers open a new id; other group helpers are flattened into
                    // the current level, and their own ConnectorOperator is not stored, since each
                    // leaf's Connector goes on its method. Pushing before and popping after the
                    // recursion keeps the stack matching the nesting.
                    if (methodHelper.IsGroup)
                        groups.Push(GetNewGroupId(deploymentType, detectionMethodGroups, groups));
                    CreateDetectionGroup(session, deploymentType, package, installer, methodHelper, detectionMethodGroups, groups);
                    if (methodHelper.IsGroup)
                        groups.Pop();
                }
            }
        }

        /// <summary>
        /// Returns null when there is no deployment type or it has no methods. If any method has a
        /// Script clause, the result holds only the first such method and the rest are left out.
        /// Otherwise the whole list, indices 0 to Count-1, is rebuilt starting with an empty ignore
        /// list.
        /// </summary>
        public static DetectionMethodGroupHelper BuildDetectionMethodHelpers(Session session, ASCMDeploymentType deploymentType)
        {
            if (deploymentType == null || deploymentType.DetectionMethods == null || !deploymentType.DetectionMethods.Any())
                return null;
            XPCollection<ASCMDetectionMethod> detectionMethods = deploymentType.DetectionMethods;
            ASCMDetectionMethod script = detectionMethods.FirstOrDefault(x => x.DetectionClause.DetectionType == DetectionTypes.Script);
            // If script
            if (script != null)
            {
                DetectionMethodGroupHelper helper = new DetectionMethodGroupHelper()
                {
                    DetectionMethods =
                    {
                        new ScriptDetectionMethodHelper()
                        {
                            // Only Id and the script fields are filled, unlike
                            // BuildDetectionMethodHelper, which also copies Connector, Value,
                            // Operator and CheckExistsOnly.
                            Id = script.Oid,
                            ScriptType = script.DetectionClause.ScriptType,
                            ScriptContent = script.DetectionClause.ScriptContent,
                            RunScriptAs32Bit = script.DetectionClause.RunScriptAs32Bit
                        }
                    }
                };
                return helper;
            }
            else
                // Else other detection clauses. Gets detection method helpers with assigned groups and operators
                return ProcessDetectionMethodListForOR(session, detectionMethods, 0, detectionMethods.Count - 1, new List<int>());
        }

        /// <summary>
        /// Goes through detection methods and depending on group and connector found gets detection method helpers for ASIT DetectionMethodGroup creation
        /// </summary>
        /// <param name="session">XPO Session</param>
        /// <param name="detectionMethods">List of detection methods</param>
        /// <param name="start">Start index from detection methods list</param>
        /// <param name="end">End index from detection methods list</param>
        /// <param name="ignoreGroupIds">Group id's to be ignored</param>
        /// <returns>Detection method helpers</returns>
        public static DetectionMethodGroupHelper ProcessDetectionMethodListForOR(Session session, XPCollection<ASCMDetectionMethod> detectionMethods, int start, int end, List<int> ignoreGroupIds)
        {
            // Only the range that is exactly index 0 (a one-method list) is handled here;
            // single-method segments elsewhere are turned into helpers by the split loops through
            // BuildHelper before any recursion.
            if (start == 0 && end == 0)
            {
                return new DetectionMethodGroupHelper()
                {
                    DetectionMethods = { BuildHelper(detectionMethods[start]) }
                };
            }

            // Find next OR index if any
            int nextDmIndex = FindNextDMIndexWithOperator(session, detectionMethods, start, end, ignoreGroupIds, ConnectorOperator.Or);
            // If OR exists
            if (nextDmIndex != -1)
            {
                // Form start end index pairs based on OR index
                Dictionary<int, int> idxPairs = new Dictionary<int, int>();
                // Each pass closes the segment ending just before the Or found and starts the next
                // one at it. Example with A, B (And), C (Or) and no groups: the Or is at 2, giving
                // segments 0–1 and 2–2, and the result is Or[And[A, B], C], so And binds tighter
                // than Or.
                while (start <= end)
                {
                    idxPairs.Add(start, nextDmIndex - 1);
                    start = nextDmIndex;
                    nextDmIndex = FindNextDMIndexWithOperator(session, detectionMethods, start, end, ignoreGroupIds, ConnectorOperator.Or);
                    if (nextDmIndex == -1)
                    {
                        idxPairs.Add(start, end);
                        break;
                    }
                }

                DetectionMethodGroupHelper helper = new DetectionMethodGroupHelper();
                // Got to create OR connected list of methods
                helper.ConnectorOperator = ConnectorOperator.Or;
                foreach (KeyValuePair<int, int> idxPair in idxPairs)
                {
                    // If index pair is same, it means only one detection method here, so create and add helper
                    if (idxPair.Key == idxPair.Value)
                    {
                        helper.DetectionMethods.Add(BuildHelper(detectionMethods[idxPair.Key]));
                    }
                    else // If else, atleast one AND is involved.
                    {
                        helper.DetectionMethods.Add(ProcessDetectionMethodListForAND(session, detectionMethods, idxPair.Key, idxPair.Value, ignoreGroupIds));
                    }
                }
                return helper;
            }
            else
            {
                // Else no or so process list for AND.
                return ProcessDetectionMethodListForAND(session, detectionMethods, start, end, ignoreGroupIds);
            }
        }

        /// <summary>
        /// Splits a range with no top-level Or at each top-level And. A one-method segment becomes
        /// a plain helper; a longer one is treated as a group, whose id is looked up from its first
        /// and last methods before it is rebuilt as an IsGroup helper.
        /// </summary>
        private static DetectionMethodGroupHelper ProcessDetectionMethodListForAND(Session session, XPCollection<ASCMDetectionMethod> dmList, int start, int end, List<int> ignoreGrpIds)
        {
            int nextDmIndex = FindNextDMIndexWithOperator(session, dmList, start, end, ignoreGrpIds, ConnectorOperator.And);
            if (nextDmIndex != -1)
            {
                Dictionary<int, int> idxPairs = new Dictionary<int, int>();
                while (nextDmIndex <= end)
                {
                    idxPairs.Add(start, nextDmIndex - 1);
                    start = nextDmIndex;
                    nextDmIndex = FindNextDMIndexWithOperator(session, dmList, start, end, ignoreGrpIds, ConnectorOperator.And);
                    if (nextDmIndex == -1)
                    {
                        idxPairs.Add(start, end);
                        break;
                    }
                }

                DetectionMethodGroupHelper helper = new DetectionMethodGroupHelper();
                helper.ConnectorOperator = ConnectorOperator.And;
                foreach (KeyValuePair<int, int> idxPair in idxPairs)
                {
                    if (idxPair.Key == idxPair.Value)
                    {
                        helper.DetectionMethods.Add(BuildHelper(dmList[idxPair.Key]));
                    }
                    else
                    {
                        // The id sits in the shared ignore list only during the recursive call, so
                        // FindNextDMIndexWithOperator looks inside this group instead of jumping
                        // over it, and later segments see the list unchanged.
                        int grpId = GetGroupIDWithDMBounds(session, dmList[idxPair.Key], dmList[idxPair.Value], ignoreGrpIds);
                        ignoreGrpIds.Add(grpId);
                        DetectionMethodGroupHelper grpHelper = ProcessDetectionMethodListForOR(session, dmList, idxPair.Key, idxPair.Value, ignoreGrpIds);
                        grpHelper.IsGroup = true;
                        helper.DetectionMethods.Add(grpHelper);
                        ignoreGrpIds.Remove(grpId);
                    }
                }
                return helper;
            }
            else
            {
                // No top-level And either, so the whole range is treated as one group and rebuilt
                // with the same lookup, ignore and recurse steps.
                int grpId = GetGroupIDWithDMBounds(session, dmList[start], dmList[end], ignoreGrpIds);
                ignoreGrpIds.Add(grpId);
                DetectionMethodGroupHelper grpHelper = ProcessDetectionMethodListForOR(session, dmList, start, end, ignoreGrpIds);
                grpHelper.IsGroup = true;
                ignoreGrpIds.Remove(grpId);
                return grpHelper;
            }
        }

        /// <summary>
        /// Returns the index of the first method after start, up to end, whose Connector equals
        /// optr at this nesting level, or -1. When the method at the current position is in a group
        /// not in ignoreGroupIds, the scan jumps to that group's last member, so connectors inside
        /// the group are not seen. If that member is end, the whole rest is one group and -1 is
        /// returned.
        /// </summary>
        private static int FindNextDMIndexWithOperator(Session session, XPCollection<ASCMDetectionMethod> detectionMethods, int start, int end, List<int> ignoreGroupIds, ConnectorOperator optr)
        {
            int idx = -1;
            while (start < end)
            {
                // Go thro' each detection method in the list starting with start index
                if (detectionMethods[start].DetectionMethodGroups != null && detectionMethods[start].DetectionMethodGroups.Count > 0)
                {
                    // Get sorted group id list for this detection method.
                    List<int> grpIds = GetSortedGroupIDs(session, detectionMethods[start].DetectionMethodGroups, false);
                    // Ids come with the most rows first, and the break keeps only the jump for the
                    // first id not ignored.
                    foreach (int grp in grpIds)
                    {
                        // If group id not in ignored group id list
                        if (ignoreGroupIds.IndexOf(grp) == -1)
                        {
                            // Find last detection method index in this group
                            start = FindLastDMIndexInGroup(session, detectionMethods, grp);
                            if (start != end)
                                break;
                            return idx;
                        }
                    }
                }
                // Move one step forward
                start++;
                // If the detection method's connector matches the requested operator
                if (detectionMethods[start].Connector == optr)
                {
                    // That is the operator index, break from here
                    idx = start;
                    break;
                }
            }
            return idx;
        }

        /// <summary>
        /// Returns this method's group ids ordered by how many ASCMDetectionMethodGroup rows each
        /// id has in the table, most first when asce is false. Example: ids 1 and 2 with 5 and 2
        /// rows give [1, 2]. The only caller calls this only when the method has at least one group
        /// row, so the IN list has at least one id.
        /// </summary>
        private static List<int> GetSortedGroupIDs(Session session, XPCollection<ASCMDetectionMethodGroup> dmgList, bool asce)
        {
            StringBuilder groupIds = new StringBuilder();
            List<int> retGIDs = new List<int>();
            
            // Build the string of group ids in the form of 1,3,4
            foreach (ASCMDetectionMethodGroup grp in dmgList)
            {
                groupIds.Append(grp.GroupId);
                groupIds.Append(",");
            }

            int len = groupIds.Length;
            // remove the last "," comma if exists.
            if (len>0 && groupIds[len-1]==',')
                groupIds.Remove(len - 1, 1);
            // form the query to group with the GroupId and order by count ASC or DESC depending on asce flag
            string query = string.Format("SELECT GroupId FROM ASCMDetectionMethodGroup WHERE GroupId IN ({0}) GROUP BY GroupId ORDER BY COUNT(GroupId) {1}", groupIds, asce ? "ASC" : "DESC");
            // Execute query
            SelectedData data = session.ExecuteQuery(query);
            // No result set gives an empty list; each row's first column is parsed as an int.
            if (data != null && data.ResultSet != null && data.ResultSet.Length > 0)
            {
                foreach (SelectStatementResultRow row in data.ResultSet[0].Rows)
                {
                    // Parse and add to list
                    if (row.Values.Length > 0)
                        retGIDs.Add(int.Parse(row.Values[0].ToString()));
                }
            }
            return retGIDs;
        }

        /// <summary>
        /// Loads every row with this GroupId, takes the DetectionMethod of the last one loaded and
        /// returns its position in dmList; IndexOf gives -1 when that method is not in the list.
        /// </summary>
        private static int FindLastDMIndexInGroup(Session session, XPCollection<ASCMDetectionMethod> dmList, int grpId)
        {
            XPCollection<ASCMDetectionMethodGroup> groups = new XPCollection<ASCMDetectionMethodGroup>(session, CriteriaOperator.Parse("GroupId=" + grpId));
            return dmList.IndexOf(groups[groups.Count - 1].DetectionMethod);
        }

        /// <summary>
        /// Finds a group whose rows' lowest and highest DetectionMethod values equal the Oids of
        /// startDM and endDM, skipping ignored ids. The first matching row wins, and -1 is returned
        /// when none match. Example: range ends with Oids 7 and 9 match a group with rows for 7, 8
        /// and 9.
        /// </summary>
        private static int GetGroupIDWithDMBounds(Session session, ASCMDetectionMethod startDM, ASCMDetectionMethod endDM, List<int> ignoreGroupIds)
        {
            int grpIdRtn = -1;
            // List to string conversion logic
            StringBuilder igIds = new StringBuilder();
            igIds.Append(string.Join(",", ignoreGroupIds));
            string query;
            // NOT IN with an empty list is not valid SQL, so the query without that clause is used
            // when nothing is ignored.
            if (igIds.Length > 0)
            {
                // If ignore group id's exist
                query =
                    string.Format("SELECT GroupId FROM (SELECT GroupId, MIN(DetectionMethod) AS mindt, MAX(DetectionMethod) AS maxdt FROM ASCMDetectionMethodGroup GROUP BY GroupId)innerquery WHERE mindt={0} and maxdt={1} and GroupId NOT IN ({2})", startDM.Oid, endDM.Oid, igIds);
            }
            else
            {
                query = string.Format("SELECT GroupId FROM (SELECT GroupId, MIN(DetectionMethod) AS mindt, MAX(DetectionMethod) AS maxdt FROM ASCMDetectionMethodGroup GROUP BY GroupId)innerquery WHERE mindt={0} and maxdt={1}", startDM.Oid, endDM.Oid);
            }
            SelectedData data = session.ExecuteQuery(query);
            if (data != null && data.ResultSet != null && data.ResultSet.Length > 0)
            {
                foreach (SelectStatementResultRow row in data.ResultSet[0].Rows)
                {
                    if (row.Values.Length > 0)
                    {
                        grpIdRtn = int.Parse(row.Values[0].ToString());
                        break;
                    }
                }
            }
            return grpIdRtn;
        }

        /// <summary>
        /// Uses the method's own clause.
        /// </summary>
        private static DetectionMethodHelper BuildHelper(ASCMDetectionMethod detectionMethod)
        {
            return ASCMDetectionMethod.BuildDetectionMethodHelper(detectionMethod, detectionMethod.DetectionClause);
        }

        /// <summary>
        /// Picks an id above every id already known: those on the open-group stack, in the session
        /// collection and on the deployment type. In order: nothing anywhere gives 1; no open group
        /// and no deployment-type rows give the collection's maximum plus 1; no open group but
        /// deployment-type rows give the larger maximum plus 1; open groups and deployment-type
        /// rows give one more than the larger of that maximum and the stack top (top 3, maximum 2
        /// gives 4); open groups alone give top plus 1.
        /// </summary>
        private static int GetNewGroupId(ASCMDeploymentType deploymentType, XPCollection<ASCMDetectionMethodGroup> detectionMethodGroups, Stack<int> groupIds)
        {
            if (groupIds.Count == 0 && detectionMethodGroups.Count == 0 && deploymentType.DetectionMethodGroups.Count == 0)
            {
                return 1;
            }
            if (groupIds.Count == 0 && deploymentType.DetectionMethodGroups.Count == 0 && detectionMethodGroups.Count > 0)
            {
                return (detectionMethodGroups.Select(x => x.GroupId).Max()) + 1;
            }
            if (groupIds.Count == 0 && deploymentType.DetectionMethodGroups.Count > 0)
            {
                return Math.Max(deploymentType.DetectionMethodGroups.Select(x => x.GroupId).Max(), detectionMethodGroups.Select(x => x.GroupId).DefaultIfEmpty(0).Max()) + 1;
            }
            if (groupIds.Count > 0 && deploymentType.DetectionMethodGroups.Count > 0)
            {
                int maxId = Math.Max(deploymentType.DetectionMethodGroups.Select(x => x.GroupId).Max(), detectionMethodGroups.Select(x => x.GroupId).DefaultIfEmpty(0).Max());
                if (maxId <= groupIds.Peek())
                {
                    return groupIds.Peek() + 1;
                }
                return maxId + 1;
            }
            return groupIds.Peek() + 1;
        }
        public ASCMDetectionMethodGroup(Session session) : base(session) { }
        /// <summary>
        /// Belongs to Session.DefaultSession rather than to a session passed in.
        /// </summary>
        public ASCMDetectionMethodGroup() : base(Session.DefaultSession) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
