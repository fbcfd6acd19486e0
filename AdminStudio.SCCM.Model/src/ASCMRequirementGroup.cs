using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using AdminStudio.Utilities;


namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Persisted link row for nested requirement groups. Every row with the same Group value
    /// belongs to one group, and each row points either at a single Requirement or at a child group
    /// id in RequirementGroup; -1 in RequirementGroup marks a requirement row.
    /// </summary>
    public class ASCMRequirementGroup : XPObject
    {
        // Fields...
        int fGroup;
        ASCMRequirement fRequirement;
        int fRequirementGroup;

        #region Methods for Handling Nested Requirement Groups

        /// <summary>
        /// Creates the template.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="template">The template.</param>
        /// <param name="connectionName">Name of the connection.</param>
        /// <returns></returns>
        public static CustomRequirementCondition CreateTemplate(Session session, ASCMCustomRequirementTemplate template, string connectionName)
        {
            // The cast throws InvalidCastException if the template is not an
            // ASCMRequirementExpression, so callers must only pass expression templates.
            ASCMRequirementExpression expression = (ASCMRequirementExpression)template;

            CustomRequirementExpressionTemplate condition = new CustomRequirementExpressionTemplate();

            // A group id of zero or less, or a group with no usable rows, yields null, and the
            // condition is then returned with no Group set.
            RequirementGroup tree = LoadGroup(expression.Group, session, connectionName);

            // Root group must have a valid child list
            if (tree != null)
            {
                // The whole root list is processed, from index 0 to Count - 1; OR binds looser
                // than AND, so ORs are split first.
                condition.Group = ProcessReqListForOR(session, tree, 0, tree.requirementList.Count - 1, ref connectionName);
            }

            return condition;
        }

        /// <summary>
        /// Loads the group.
        /// </summary>
        /// <param name="groupID">The group ID.</param>
        /// <param name="session">The session.</param>
        /// <param name="connectionName">Name of the connection.</param>
        /// <param name="parentGroup">The parent group.</param>
        /// <returns></returns>
        public static RequirementGroup LoadGroup(int groupID, Session session, string connectionName, RequirementGroup parentGroup = null)
        {
            // Ids of zero or below mean "no group", so nothing is queried.
            if (groupID <= 0)
            {
                return null;
            }

            // The parent link is set before the children are loaded, so each child group can refer
            // back to the group that holds it.
            RequirementGroup group = new RequirementGroup { parent = parentGroup };

            using (var cursor = new XPCollection<ASCMRequirementGroup>(session, new BinaryOperator("Group", groupID)))
            {
                foreach (var reqGroup in cursor)
                {
                    // A row that has both a requirement and a child id, or neither, matches no
                    // branch and is skipped.
                    if (reqGroup.Requirement == null && reqGroup.RequirementGroup != -1)
                    {
                        // Recursion builds the tree depth first. A child that comes back empty is
                        // not added.
                        RequirementGroup childGroup = LoadGroup(reqGroup.RequirementGroup, session, connectionName, group);
                        if (childGroup != null)
                        {
                            group.requirementList.Add(childGroup);
                        }
                    }
                    else if (reqGroup.Requirement != null && reqGroup.RequirementGroup == -1)
                    {
                        group.requirementList.Add(reqGroup.Requirement);
                    }
                }
            }


            // An empty group is reported as null, so callers can tell "nothing to evaluate" from a
            // group without children.
            if (group.requirementList.Count == 0)
            {
                return null;
            }

            return group;
        }

        /// <summary>
        /// Processes the req list for or.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="groupTree">The group tree.</param>
        /// <param name="startIndex">The start index of the required list.</param>
        /// <param name="indexIndex">The ending index of required list.</param>
        /// <param name="connectionName">Name of the connection.</param>
        /// <returns></returns>
        public static CustomRequirementGroup ProcessReqListForOR(Session session, RequirementGroup groupTree, int startIndex, int indexIndex, ref string connectionName)
        {
            // By default (no ORs here) we will return null
            CustomRequirementGroup returnGroup = null;

            // An empty list, or a start index past its end, gives null instead of throwing on the
            // index.
            if (groupTree == null || groupTree.requirementList.Count == 0 || groupTree.requirementList.Count <= startIndex)
            {
                return returnGroup;
            }

            // This special case only applies to a whole list of exactly one item. One item at a
            // later position falls through to the OR and AND search.
            if (startIndex == 0 && indexIndex == 0)
            {
                // There is only one item in the group
                returnGroup = new CustomRequirementGroup();

                if (groupTree.requirementList[startIndex] is RequirementGroup)
                {
                    RequirementGroup childGroup = groupTree.requirementList[startIndex] as RequirementGroup;

                    CustomRequirementGroup templateGroup = ProcessReqListForOR(
                            session,
                            childGroup,
                            0,
                            childGroup.requirementList.Count - 1,
                            ref connectionName);

                    // IsGroup marks the result as a bracketed subgroup. This throws if the child
                    // produced null.
                    templateGroup.IsGroup = true;

                    returnGroup.Requirements.Add(templateGroup);
                }
                else
                {
                    returnGroup.Requirements.Add(
                        ASCMRequirement.CreateRequirementHelper(session, groupTree.requirementList[0] as ASCMRequirement, connectionName));
                }

                return returnGroup;
            }

            // Check list for OR First; by definition, the next item after this is a Requirement, not a RequirementGroup
            int orIndex = FindNextReqIndexWithOperator(groupTree, startIndex, indexIndex, ConnectorOperator.Or);
            // orIndex is the first item after startIndex whose connector, or whose subgroup's
            // first connector, is Or. That item opens the next OR operand.
            if (orIndex != -1)
            {
                Dictionary<int, int> sliceIndex = new Dictionary<int, int>();
                // Find all the series of AND requirements and store their start index and end index
                do
                {
                    // Each slice runs from its start to the item just before the next Or. For
                    // example, with Or at 2 and 4 in items 0..5 the slices are 0-1, 2-3 and 4-5.
                    sliceIndex.Add(startIndex, orIndex - 1);
                    // Reset Start and End Index
                    startIndex = orIndex;
                    orIndex = FindNextReqIndexWithOperator(groupTree, startIndex, indexIndex, ConnectorOperator.Or);

                } while (orIndex != -1);

                // The last slice always runs to indexIndex. Slice starts strictly increase, so the
                // dictionary keys never collide.
                sliceIndex.Add(startIndex, indexIndex);
                returnGroup = new CustomRequirementGroup();
                returnGroup.ConnectorOperator = ConnectorOperator.Or;

                // Entries are read back in insertion order, which keeps the OR operands in list
                // order.
                foreach (var entry in sliceIndex)
                {
                    if (entry.Key == entry.Value)
                    {
                        // Only one Item
                        if (groupTree.requirementList[entry.Key] is RequirementGroup)
                        {
                            RequirementGroup childGroup = groupTree.requirementList[entry.Key] as RequirementGroup;

                            CustomRequirementGroup templateGroup = ProcessReqListForOR(
                                session,
                                childGroup,
                                0,
                                childGroup.requirementList.Count - 1,
                                ref connectionName);

                            templateGroup.IsGroup = true;

                            returnGroup.Requirements.Add(templateGroup);
                        }
                        else
                        {
                            returnGroup.Requirements.Add(
                                ASCMRequirement.CreateRequirementHelper(session, groupTree.requirementList[entry.Key] as ASCMRequirement, connectionName));
                        }
                    }
                    else
                    {
                        // A slice of several items holds no Or, so it is built as an AND chain. If
                        // it also holds no And connector, the AND method returns null, and that
                        // null is added.
                        returnGroup.Requirements.Add(
                            ProcessReqListForAND(groupTree, session, entry.Key, entry.Value, ref connectionName));
                    }
                }
            }
            else
            {
                // There are no ORs, so process ANDs
                return ProcessReqListForAND(groupTree, session, startIndex, indexIndex, ref connectionName);
            }

            return returnGroup;
        }

        /// <summary>
        /// Processes the req list for and.
        /// </summary>
        /// <param name="groupTree">The group tree.</param>
        /// <param name="session">The session.</param>
        /// <param name="startIndex">The start index of the required list.</param>
        /// <param name="endIndex">The ending index of required list.</param>
        /// <param name="connectionName">Name of the connection.</param>
        /// <returns></returns>
        private static CustomRequirementGroup ProcessReqListForAND(RequirementGroup groupTree, Session session, int startIndex, int endIndex, ref string connectionName)
        {
            // By default (no ANDs here) we will return null
            CustomRequirementGroup returnGroup = null;

            // Check list for AND; by definition, the next item after this is a Requirement, not a RequirementGroup
            int andIndex = FindNextReqIndexWithOperator(groupTree, startIndex, endIndex, ConnectorOperator.And);
            // When no And connector appears after startIndex the result is null, even when the
            // range holds several items.
            if (andIndex != -1)
            {
                Dictionary<int, int> sliceIndex = new Dictionary<int, int>();
                // Find all the series of AND requirements and store their start and end index
                while (andIndex <= endIndex)
                {
                    // Each AND operand runs from its start to just before the next And. For
                    // example, with And at 1 and 3 in items 0..3 the slices are 0-0, 1-2 and 3-3.
                    sliceIndex.Add(startIndex, andIndex - 1);
                    startIndex = andIndex;
                    andIndex = FindNextReqIndexWithOperator(groupTree, startIndex, endIndex, ConnectorOperator.And);
                    if (andIndex == -1)
                    {
                        sliceIndex.Add(startIndex, endIndex);
                        break;
                    }
                }

                returnGroup = new CustomRequirementGroup();
                returnGroup.ConnectorOperator = ConnectorOperator.And;

                foreach (var entry in sliceIndex)
                {
                    // Only single-item slices are added. A slice of two or more items, such as 1-2
                    // above, is not added to the result.
                    if (entry.Key == entry.Value)
                    {
                        // Only one Item
                        if (groupTree.requirementList[entry.Key] is RequirementGroup)
                        {
                            RequirementGroup childGroup = groupTree.requirementList[entry.Key] as RequirementGroup;
                            CustomRequirementGroup templateGroup = ProcessReqListForOR(
                                session,
                                childGroup,
                                0,
                                childGroup.requirementList.Count - 1,
                                ref connectionName);

                            templateGroup.IsGroup = true;

                            returnGroup.Requirements.Add(templateGroup);
                        }
                        else
                        {
                            returnGroup.Requirements.Add(
                                ASCMRequirement.CreateRequirementHelper(session, groupTree.requirementList[entry.Key] as ASCMRequirement, connectionName));
                        }
                    }
                }

            }

            return returnGroup;
        }


        /// <summary>
        /// Finds the next req index with operator.
        /// </summary>
        /// <param name="groupTree">The group tree.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="endIndex">The end index.</param>
        /// <param name="connectorOperator">The connector operator.</param>
        /// <returns></returns>
        private static int FindNextReqIndexWithOperator(RequirementGroup groupTree, int startIndex, int endIndex, ConnectorOperator connectorOperator)
        {
            // The search starts after startIndex, because the connector of the slice's first item
            // links it to the slice before it.
            for (int i = startIndex + 1; i <= endIndex && i < groupTree.requirementList.Count; i++)
            {
                ASCMRequirement reqest = groupTree.requirementList[i] as ASCMRequirement;
                if (reqest != null)
                {
                    if (reqest.Connector == connectorOperator)
                    {
                        return i;
                    }
                }

                // If start with sub group, group has to start with the operator of this operator
                RequirementGroup requirementGroup = groupTree.requirementList[i] as RequirementGroup;
                if (requirementGroup != null && IsGroupFirstItemWithOperator(requirementGroup, connectorOperator))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines whether [is group first item with operator] [the specified operator].
        /// </summary>
        /// <param name="requirementGroup">The requirement group.</param>
        /// <param name="connectorOperator">The connector operator.</param>
        /// <returns>
        ///   <c>true</c> if [is group first item with operator] [the specified operator]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsGroupFirstItemWithOperator(RequirementGroup requirementGroup, ConnectorOperator connectorOperator)
        {
            // Recurses down first children until it reaches a requirement. An empty or null child
            // list throws here.
            if (requirementGroup.requirementList[0] is ASCMRequirement)
            {
                return (requirementGroup.requirementList[0] as ASCMRequirement).Connector == connectorOperator;
            }
            return IsGroupFirstItemWithOperator(requirementGroup.requirementList[0] as RequirementGroup, connectorOperator);
        }

        #endregion

        //BEGIN Persistent Properties//

        #region Group
        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>The group.</value>
        public int Group
        {
            get
            {
                return fGroup;
            }
            set
            {
                SetPropertyValue("Group", ref fGroup, value);
            }
        }
        #endregion

        #region Requirement
        /// <summary>
        /// Gets or sets the requirement.
        /// </summary>
        /// <value>The requirement.</value>
        [Association("ASCMRequirementGroupReferencesASCMRequirement")]
        public ASCMRequirement Requirement
        {
            get
            {
                return fRequirement;
            }
            set
            {
                SetPropertyValue("Requirement", ref fRequirement, value);
            }
        }

        #endregion

        #region RequirementGroup
        /// <summary>
        /// Gets or sets the requirement group.
        /// </summary>
        /// <value>The requirement group.</value>
        public int RequirementGroup
        {
            get
            {
                return fRequirementGroup;
            }
            set
            {
                SetPropertyValue("RequirementGroup", ref fRequirementGroup, value);
            }
        }
        #endregion
        //END Persistent Properties
        public ASCMRequirementGroup(Session session)
            : base(session)
        { }

        // This constructor is used when an object is loaded from a persistent storage.
        // Do not place any code here.
        public ASCMRequirementGroup()
            : base(DevExpress.Xpo.Session.DefaultSession)
        { }

        public override void AfterConstruction() 
        {
            base.AfterConstruction();

        }

    }

    public class RequirementGroup
    {
        public RequirementGroup parent;
        /// <summary>
        /// Holds ASCMRequirement leaves and nested RequirementGroup nodes, mixed and in list order.
        /// </summary>
        public List<Object> requirementList;

        /// <summary>
        /// Initializes a new instance of the <see cref="RequirementGroup"/> class.
        /// </summary>
        public RequirementGroup()
        {
            this.parent = null;
            this.requirementList = new List<Object>();
        }
    }

    public static class ReturnCodeTypesExtension
    {
        /// <summary>
        /// Converts the enum to its description text, which is the form stored in
        /// ASCMReturnCodes.CodeType.
        /// </summary>
        public static string ToDescription(this ReturnCodeTypes codeType)
        {
            return AdminStudio.Utilities.Provider.GeneralUtilities.GetEnumDescription(codeType);
        }
    }
}
