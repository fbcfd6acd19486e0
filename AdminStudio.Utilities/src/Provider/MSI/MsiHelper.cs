using AdminStudio.Logger;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace AdminStudio.Utilities.Provider.MSI
{
    /// <summary>
    /// Provides support for Windows Installer packages.
    /// </summary>
    public class MsiHelper
    {
        #region Category Constants
        /// <summary>
        /// Best Practice Category
        /// </summary>
        public const string BEST_PRACTICE_CATEGORY = "Windows Installer Best Practices";

        /// <summary>
        /// App-V Best Practice Category
        /// </summary>
        public const string BEST_PRACTICE_CATEGORY_APPV = "Microsoft App-V Best Practices";

        /// <summary>
        /// Conflict Category
        /// </summary>
        public const string CONFLICT_CATEGORY = "Windows Installer Conflicts";

        /// <summary>
        /// App-V Conflict Category
        /// </summary>
        public const string CONFLICT_CATEGORY_APPV = "Microsoft App-V Conflicts";
        #endregion

        /// <summary>
        /// Gets a specific property from the package definition.
        /// </summary>
        /// <param name="strPackagePath">Path of .msi file.</param>
        /// <param name="strPropertyName">Property name.</param>
        /// <returns>Value of the property.</returns>
        public static string GetPropertyValue(string strPackagePath, string strPropertyName)
        {
            string strVal = string.Empty;

            try
            {
                // Read-only mode is used, so Dispose does not commit anything. A missing file
                // returns the empty string.
                using (MsiDatabase msiDatabase = new MsiDatabase(strPackagePath, WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly))
                {
                    strVal = msiDatabase.GetProperty(strPropertyName);
                }
            }
            catch (Exception exWindowsInstaller)
            {
                AdminStudio.Logger.Logging.logger.Error(exWindowsInstaller.Message + "\n" + exWindowsInstaller.StackTrace);
            }

            return strVal;
        }

        /// <summary>
        /// Sets a specific property in the package definition.
        /// </summary>
        /// <param name="strPackagePath">Path of .msi file.</param>
        /// <param name="strPropertyName">Property name.</param>
        /// <param name="strValue">Value of property.</param>
        /// <returns>True if property is set, false if not.</returns>
        public static bool SetPropertyValue(string strPackagePath, string strPropertyName, string strValue)
        {
            bool blnSetProperty = false;
            try
            {
                // Transact mode is required here: disposing at the end of the using block is what
                // commits the UPDATE to the file.
                using (MsiDatabase msiDatabase = new MsiDatabase(strPackagePath, WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeTransact))
                {
                    blnSetProperty = msiDatabase.SetProperty(strPropertyName, strValue);
                }
            }
            catch (Exception exWindowsInstaller)
            {
                AdminStudio.Logger.Logging.logger.Error(exWindowsInstaller.Message + "\n" + exWindowsInstaller.StackTrace);
            }

            return blnSetProperty;
        }

        /// <summary>
        /// Gets the MSI Summary Information
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa372098(v=vs.85).aspx
        /// </summary>
        /// <param name="strMsiPath">Path to the MSI file</param>
        /// <returns>SummaryInfo object <see cref="WindowsInstaller.SummaryInfo" /></returns>
        public static WindowsInstaller.SummaryInfo GetMsiSummaryInfo(string strMsiPath)
        {
            try
            {
                // The database is not disposed here, as that would release the returned SummaryInfo
                // with it; the read-only database is left to the garbage collector.
                var database = new MsiDatabase(strMsiPath, WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
                return database.GetSummaryInfo();
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message + "\n" + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Determines whether the specified file is an MSI file.
        /// </summary>
        public static bool IsMSIFile(string file)
        {
            using (MsiDatabase sDataBase = new MsiDatabase(file, WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly))
            {
                // Valid is true only when the file exists and OpenDatabase succeeded. Unlike the
                // other helpers, this method does not catch exceptions.
                return sDataBase.Valid;
            }
        }

        /// <summary>
        /// Reads the ACE rules of the .Ace file that apply to the package type and resolves their test categories in the catalog.
        /// </summary>
        /// <param name="strAceFile">The path to the .Ace file.</param>
        /// <param name="nPackageType">Represents the type of package being analyzed.</param>
        /// <param name="connectionString">The SQL Server connection string.</param>
        /// <returns>Returns a generic list of selected AceInfo instances.</returns>
        public List<AceInfo> GetSourceAces(string strAceFile, int nPackageType, string connectionString)
        {
            List<AceInfo> lstAceInfoFromMsi = new List<AceInfo>();
            AceInfo aceInfo;

            // Only rules with an Attribute above zero are read. Each rule is joined to its error
            // text by matching the action name to the conflict name. Record fields 1 to 9 follow
            // the SELECT order.
            string strACEQuery = @"SELECT _ACEError.Error, _ACECustomAction.Type, _ACECustomAction.TypeDescription, _ACECustomAction.Action, " +
                                  "_ACECustomAction.Description, _ACECustomAction.HelpURL, _ACECustomAction.PackageType, _ACECustomAction.BriefDescription, " +
                                  "_ACEError.Description FROM _ACECustomAction, _ACEError WHERE _ACECustomAction.Action = _ACEError.Conflict AND _ACECustomAction.Attribute > 0";

            try
            {
                using (MsiDatabase msiACEFile = new MsiDatabase(strAceFile, WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly))
                {
                    MsiView view = msiACEFile.GetView(strACEQuery);
                    if ((view != null) && view.Valid)
                    {
                        WindowsInstaller.Record record;

                        while ((record = view.Fetch()) != null)
                        {
                            // Only populate ACE recs that have this package type
                            int nPackageTypeBitField = record.IntegerData[7];
                            // Field 7 is a bit field of package types. A rule is kept only when it
                            // shares at least one bit with nPackageType. For example, a field of 3
                            // (binary 011) matches a type of 2 but not a type of 4.
                            if ((nPackageTypeBitField & nPackageType) == 0)
                                continue;

                            aceInfo = new AceInfo();
                            int nIceType = record.IntegerData[2];
                            // The rule counts as a conflict rule only when the
                            // ACERULE_SOURCE_TARGET bit (512) is set in field 1.
                            int nSourceTargetBits = record.IntegerData[1] & ACERULE_SOURCE_TARGET;
                            // Bit 32 of the package type field routes the rule to the App-V
                            // categories and test types.
                            bool bRunOnClientApps = (nPackageTypeBitField & Constants.ACE_APPV_PACKAGE) == Constants.ACE_APPV_PACKAGE;

                            bool bConflictRule = (nSourceTargetBits == ACERULE_SOURCE_TARGET);
                            string strCategory = bRunOnClientApps ? (bConflictRule ? CONFLICT_CATEGORY_APPV : BEST_PRACTICE_CATEGORY_APPV) :
                                                    (bConflictRule ? CONFLICT_CATEGORY : BEST_PRACTICE_CATEGORY);

                            switch (nIceType)
                            {
                                // Table Validation ICE
                                case (1):
                                    // Each test type number corresponds to one pair of App-V flag
                                    // and conflict flag, for example App-V conflict gives 18 and
                                    // plain best practice gives 0. These numbers must match
                                    // TestType in ASTest for the lookup below to succeed.
                                    aceInfo.TestType = bRunOnClientApps ? (bConflictRule ? 18 : 17) : (bConflictRule ? 10 : 0);
                                    break;

                                // Instance Rules ICE
                                case (2):
                                case (3):
                                    aceInfo.TestType = bRunOnClientApps ? (bConflictRule ? 49 : 48) : (bConflictRule ? 20 : 15);
                                    break;

                                default:
                                    // Rules of any other type are skipped before any database
                                    // work, so they never reach the catalog.
                                    continue;
                            }

                            aceInfo.TestCategory = record[3];
                            aceInfo.TestName = record[4];
                            aceInfo.TestDescription = record[5];
                            aceInfo.TestHelpURL = record[6];
                            aceInfo.TestBriefDescription = record[8];
                            aceInfo.TestFailureMessage = record[9];
                            aceInfo.TestStatus = false;
                            // This is the fallback internal ID, kept when no matching ASTest row
                            // exists.
                            aceInfo.TestIdInternal = "ACEx?";

                            //Get the Test category ID.
                            string sql = "Select [OID] from [dbo].[ASTestCategory] where [Name]=@category and [ParentCategory]=(Select [OID] from [dbo].[ASTestCategory] where [Name]=@parentCategory)";
                            // A new connection is opened for every rule. It is closed only at the
                            // end of the loop body, so an exception in between leaves it open.
                            SqlConnection sqlConnection = new SqlConnection(connectionString);
                            SqlCommand cmd = new SqlCommand(sql);
                            cmd.Connection = sqlConnection;
                            cmd.CommandType = CommandType.Text;
                            // Null category names are passed as empty strings, because
                            // AddWithValue with a null value would send no value for the
                            // parameter.
                            cmd.Parameters.AddWithValue("@category", aceInfo.TestCategory ?? string.Empty);
                            cmd.Parameters.AddWithValue("@parentCategory", strCategory);
                            sqlConnection.Open();
                            // A null result means no category with this name exists under the
                            // parent category.
                            object nCategoryID = cmd.ExecuteScalar();
                            if (nCategoryID == null)
                            {
                                //Add the ACE test category only if does not already exist.
                                string sqlInsert = "INSERT INTO [dbo].[ASTestCategory] ([Name],[CategoryDescription],[CategoryInternalId],[ParentTestSet],[ParentCategory],[DisplayOrder])" +
                                                    "VALUES(@category,@category,N'ACE',(Select [ParentTestSet] from [dbo].[ASTestCategory] where [Name]=@parentCategory)" +
                                                     ",(Select [OID] from [dbo].[ASTestCategory] where [Name]=@parentCategory),(Select MAX([DisplayOrder])+1 from [dbo].[ASTestCategory] where [ParentCategory]=(Select [OID] from [dbo].[ASTestCategory] where [Name]=@parentCategory)))";
                                cmd.CommandText = sqlInsert;
                                int nRowAffected = cmd.ExecuteNonQuery();
                                if (nRowAffected == 1)
                                {
                                    sql = "Select [OID] from [dbo].[ASTestCategory] where [Name]=@category and [ParentCategory]=(Select [OID] from [dbo].[ASTestCategory] where [Name]=@parentCategory)";
                                    cmd.CommandText = sql;
                                    // The OID is read back with a second query, because the INSERT
                                    // does not return it.
                                    nCategoryID = cmd.ExecuteScalar();
                                }
                            }
                            if (nCategoryID != null)
                            {
                                // This cast assumes that OID is an int column. Any other type
                                // throws, and the exception ends the whole loop.
                                aceInfo.TestCategoryID = (int)nCategoryID;

                                //Get the TestIdInternal for the above TestID for ICE's that are not modified in the latest version.
                                sql = "Select [TestIdInternal] from [dbo].[ASTest] where [TestType]=@testType and [ParentCategory]=@categoryId and [TestName]=@testName";
                                cmd.CommandText = sql;
                                // The new parameters are added alongside the category parameters
                                // that are already there, which is harmless because this query
                                // uses only @categoryId from the earlier step.
                                cmd.Parameters.AddWithValue("@testType", aceInfo.TestType);
                                cmd.Parameters.AddWithValue("@categoryId", aceInfo.TestCategoryID);
                                cmd.Parameters.AddWithValue("@testName", aceInfo.TestName ?? string.Empty);
                                object objTestIdInternal = cmd.ExecuteScalar();
                                if (objTestIdInternal != null)
                                    aceInfo.TestIdInternal = (string)objTestIdInternal;

                                // Rules whose category could neither be found nor created are left
                                // out of the result.
                                lstAceInfoFromMsi.Add(aceInfo);
                            }
                            sqlConnection.Close();
                        }
                    }
                }
            }
            catch (Exception exACEDBException)
            {
                AdminStudio.Logger.Logging.logger.Error(exACEDBException.Message + "\n" + exACEDBException.StackTrace);
            }
            // After an exception, the rules gathered before the failure are still returned.
            return lstAceInfoFromMsi;
        }

        /// <summary>
        /// Determines whether the specified file is an x64 compatible.
        /// </summary>
        public static bool Is64Bit(string file)
        {
            using (InstallPackage sDataBase = new InstallPackage(file, DatabaseOpenMode.ReadOnly))
            {
                // The Template summary property starts with the platform. An empty value is
                // treated as 32-bit.
                string strPlatform = sDataBase.SummaryInfo.Template;

                if (string.IsNullOrEmpty(strPlatform))
                    return false;

                // This is a substring test, so "x64", "Intel64" and "AMD64" each match wherever
                // they appear in the Template, including in a list such as "Intel,x64".
                return strPlatform.Contains("Intel64") || strPlatform.Contains("x64") || strPlatform.Contains("AMD64");
            }
        }

        /// <summary>
        /// Flag to represent whether an ICE Rules Test is a Conflict type or Best Pratice type.
        /// If the value of this attribute is set to 512, this row defines a source rule.
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa368026(v=vs.85).aspx
        /// </summary>
        public const int ACERULE_SOURCE_TARGET = 0x00000200;
    }
}
