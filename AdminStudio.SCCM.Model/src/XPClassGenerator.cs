/*
 * Builds XPO class metadata at runtime from the schema of existing database tables.
 * GenerateXpClassesFromTable creates classes for a plugin's property, value, enum and tab tables.
 * It then links properties to values, and values to the package class, through associations named
 * after the plugin ID. CreateXpClass reads each table's columns through the session's connection
 * and maps every non-foreign-key column. GetXPClassInfoForTable looks up a class by name or object
 * and returns null on any failure.
 */
using AdminStudio.Logger;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.SCCM.Model
{
    public class XPClassGenerator
    {
        Session _session;
        private readonly string assemblyName = "AdminStudio.SCCM.Model";        
        public Dictionary<string, string> distributionSpecificTables = new Dictionary<string, string>();
        public XPClassGenerator(Session session)
        {
            this._session = session;
        }
        public void GenerateXpClassesFromTable(DistributionSystemTableInfo tableInfo)
        {
            XPClassInfo propertyClass = CreateXpClass(tableInfo.PropertyTable, typeof(BasePersistentClass));
            XPClassInfo propertyValueClass = CreateXpClass(tableInfo.PropertyValueTable, typeof(BasePersistentClass));
            
            try
            {
                // A failure creating the enum table class is logged and skipped; failures for the
                // other tables propagate to the caller.
                CreateXpClass(tableInfo.PropertyValueEnumTable, typeof(BasePersistentClass));                
            }
            catch (Exception ex)
            {
                Logger.Logging.logger.Error(ex.Message);
            }

            
            CreateXpClass(tableInfo.PropertyTabTable, typeof(BasePersistentClass));

            
            
            XPClassInfo packageClass = _session.GetClassInfo(typeof(ASCMPackage));
                       
            // Each association is declared twice under the same name: once with the element type
            // for the collection side and once plain for the reference side. XPO pairs the two
            // ends by that shared name.
            AssociationAttribute assoc_PropertyToValue_1 = new AssociationAttribute("RefPropToValue_" + tableInfo.PluginID, null, propertyValueClass.FullName);
            AssociationAttribute assoc_PropertyToValue = new AssociationAttribute("RefPropToValue_" + tableInfo.PluginID);

            AssociationAttribute assoc_ValueToPackage_1 = new AssociationAttribute("RefValueToPkg_" + tableInfo.PluginID, null, propertyValueClass.FullName);
            AssociationAttribute assoc_ValueToPackage = new AssociationAttribute("RefValueToPkg_" + tableInfo.PluginID);
            
            propertyClass.CreateMember("PropertyValueCollection", typeof(XPCollection), true, new Attribute[] { assoc_PropertyToValue_1 });
            // Key(false) marks the reference as a key member whose value the database does not
            // generate.
            propertyValueClass.CreateMember("Property", propertyClass, new Attribute[] { new KeyAttribute(false), assoc_PropertyToValue });
                        
            packageClass.CreateMember("PropertyValueCollection_" + tableInfo.PluginID, typeof(XPCollection), true, new Attribute[] { assoc_ValueToPackage_1 });
            propertyValueClass.CreateMember("Package", packageClass, new Attribute[] { new KeyAttribute(false), assoc_ValueToPackage });
        }
        public XPClassInfo GetXPClassInfoForTable(object table)
        {
            try
            {                
                if (table is string)
                {                    
                    return _session.GetClassInfo(assemblyName, table.ToString());
                }
                else
                {                    
                    return this._session.GetClassInfo(table);
                }
            }
            catch (Exception)
            {                
                // Any lookup exception is swallowed, so callers must treat null as not found.
                return null;
            }
           
        }
        private XPClassInfo CreateXpClass(string name, Type baseType)
        {            
            string primaryKey = string.Empty;
            // AutoCreateOption.None reads the schema without creating or changing tables. Only the
            // first table returned for the name is used.
            DBTable table = ((IDataStoreSchemaExplorer)XpoDefault.GetConnectionProvider(this._session.Connection, AutoCreateOption.None)).GetStorageTables(new string[1] { name })[0];
            
            List<DBForeignKey> dbForeignKeyCollection = table.ForeignKeys;
            
            XPClassInfo mappedClassInfo = _session.Dictionary.CreateClass(_session.Dictionary.QueryClassInfo(baseType), table.Name);

            // Only the first primary key column is taken, so any further columns of a composite
            // key become ordinary members.
            if (table.PrimaryKey != null)
                primaryKey = table.PrimaryKey.Columns[0];
            
            
            foreach (DBColumn column in table.Columns)
            {
                if (dbForeignKeyCollection.Any(x => x.Columns.Contains(column.Name)))
                    continue;

                XPMemberInfo memberInfo = mappedClassInfo.CreateMember(column.Name, DBColumn.GetType(column.ColumnType));

                if (primaryKey != null)
                    if (primaryKey == column.Name)
                       {
                        memberInfo.AddAttribute(new KeyAttribute(column.IsIdentity));
                        }

            }
            return mappedClassInfo;
        }
    }
}
