/*
 * Holds one ordered group inside an App-V environment and owns the package entries placed in it.
 * Removing a group from its environment's collection deletes the group, and removing an entry from
 * GroupDeploymentTypes deletes that entry, so ownership runs from environment to group to entry.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    [DeferredDeletion(false)]
    public class ASCMAppVEnvGroup : XPObject
    {
        public ASCMAppVEnvGroup(Session session) : base(session) { }

        string appVEnvGroupName;
        public string AppVEnvGroupName
        {
            get { return appVEnvGroupName; }
            set { SetPropertyValue<string>("AppvEnvGroupName", ref appVEnvGroupName, value); }
        }

        /// <summary>
        /// Copied to AppVEnvGroupHelper.Order when helpers are built; nothing here keeps the values
        /// unique or contiguous.
        /// </summary>
        int groupOrder;
        public int GroupOrder
        {
            get { return groupOrder; }
            set { SetPropertyValue("GroupOrder", ref groupOrder, value); }
        }

        XPCollection<ASCMAppVEnvGroupObject> groupdeploymentTypes;
        [Association("AppvEnvGroup-GroupObjects")]
        public XPCollection<ASCMAppVEnvGroupObject> GroupDeploymentTypes
        {
            // As in ASCMAppVEnv.AppvEnvGroups, removing an entry from this collection deletes the
            // entry object.
            get
            {
                XPCollection<ASCMAppVEnvGroupObject> groupObjects = GetCollection<ASCMAppVEnvGroupObject>("GroupDeploymentTypes");
                groupObjects.DeleteObjectOnRemove = true;
                return groupObjects;
            }
            set { SetPropertyValue("GroupDeploymentTypes", ref groupdeploymentTypes, value); }
        }

        ASCMAppVEnv appvEnv;
        [Association("AppvEnv-AppvEnvGroups")]
        public ASCMAppVEnv AppvEnv
        {
            get { return appvEnv; }
            set { SetPropertyValue<ASCMAppVEnv>("AppvEnv", ref appvEnv, value); }
        }

        /// <summary>
        /// NonPersistent keeps these public flags out of the table, since XPO otherwise maps public
        /// fields. They exist only in memory, are lost on reload, and are separate from XPO's
        /// IsDeleted.
        /// </summary>
        [NonPersistent]
        public bool isDeleted;
        [NonPersistent]
        public bool isNewlyAdded;

        [NonPersistent]
        public bool isEditable;
    }
}
