-- Stored procedures and scalar functions the code calls (Session.ExecuteSproc and
-- GetObjectsFromSproc, SELECT dbo.<function>(...)). Each result set has the columns its caller
-- reads, in the order it reads them (the member order of the class it fills, or the order of
-- the caller's LoadDataMemberOrderItem list). Each routine is dropped and made again, so the
-- script can run again on a catalog that has them.

-- ---------------------------------------------------------------------------------------------
-- Helper functions
-- ---------------------------------------------------------------------------------------------

-- The test category (TestCategory) of a test type (TestType), as the TestType values'
-- TestDescription attributes give it: 0 AppCompat, 1 Browser, 2 Conflict, 3 BestPractice,
-- 4 RemoteApp, 5 VirtReady, 6 RiskAssessment, 7 MSIXConversionCompatibility, -1 unknown.
IF OBJECT_ID(N'[dbo].[ASTestCategoryOf]', N'FN') IS NOT NULL
DROP FUNCTION [dbo].[ASTestCategoryOf]
GO
CREATE FUNCTION [dbo].[ASTestCategoryOf](@TestType int)
RETURNS int
AS
BEGIN
	RETURN CASE
		WHEN @TestType IN (0, 1, 15, 17, 33, 35, 39, 48, 51) THEN 3
		WHEN @TestType IN (6, 7, 16, 34, 47) THEN 1
		WHEN @TestType IN (10, 18, 20, 49) THEN 2
		WHEN @TestType IN (2, 43) THEN 4
		WHEN @TestType IN (11, 12, 13, 14, 21, 23, 38) THEN 5
		WHEN @TestType IN (36, 37, 44, 59, 61) THEN 6
		WHEN @TestType = 62 THEN 7
		WHEN @TestType IN (3, 4, 5, 8, 9, 19, 24, 25, 26, 27, 28, 29, 30, 31, 32, 40, 41, 42, 45, 46, 50,
			52, 53, 54, 55, 56, 57, 58, 60, 64, 65, 66, 68, 69, 70, 71, 72) THEN 0
		ELSE -1
	END
END
GO

-- The state (TestStates) of a package for one test category (see ASTestCategoryOf; 8 stands for
-- the web deployment tests, test type 39): 7 errors with fixes, 6 errors, 5 warnings with fixes,
-- 4 warnings, 1 tests ran without findings, 8 no test of the category has run.
IF OBJECT_ID(N'[dbo].[ASTestState]', N'FN') IS NOT NULL
DROP FUNCTION [dbo].[ASTestState]
GO
CREATE FUNCTION [dbo].[ASTestState](@PkgRowID int, @Category int)
RETURNS int
AS
BEGIN
	DECLARE @errors int, @fixableErrors int, @warnings int, @fixableWarnings int, @conflicts int, @runs int

	SELECT @errors = SUM(CASE WHEN [ResultSeverity] = 0 THEN 1 ELSE 0 END),
		@fixableErrors = SUM(CASE WHEN [ResultSeverity] = 0 AND [IsFixable] > 0 THEN 1 ELSE 0 END),
		@warnings = SUM(CASE WHEN [ResultSeverity] = 1 THEN 1 ELSE 0 END),
		@fixableWarnings = SUM(CASE WHEN [ResultSeverity] = 1 AND [IsFixable] > 0 THEN 1 ELSE 0 END)
	FROM [dbo].[ASTestResult]
	WHERE [PkgRowID_] = @PkgRowID AND [GCRecord] IS NULL
		AND (dbo.ASTestCategoryOf([ResultTestType]) = @Category OR (@Category = 8 AND [ResultTestType] = 39))

	SELECT @conflicts = COUNT(*) FROM [dbo].[cstblConflictResults]
	WHERE [PkgRowID_] = @PkgRowID AND @Category = 2 AND [Category] = 0

	SELECT @runs = COUNT(*) FROM [dbo].[ASTestRunStats]
	WHERE [PkgRowID_] = @PkgRowID AND [GCRecord] IS NULL
		AND (dbo.ASTestCategoryOf([TestType]) = @Category OR (@Category = 8 AND [TestType] = 39))

	SET @errors = ISNULL(@errors, 0) + ISNULL(@conflicts, 0)
	RETURN CASE
		WHEN @errors > 0 AND ISNULL(@fixableErrors, 0) > 0 THEN 7
		WHEN @errors > 0 THEN 6
		WHEN ISNULL(@warnings, 0) > 0 AND ISNULL(@fixableWarnings, 0) > 0 THEN 5
		WHEN ISNULL(@warnings, 0) > 0 THEN 4
		WHEN ISNULL(@runs, 0) > 0 THEN 1
		ELSE 8
	END
END
GO

-- ---------------------------------------------------------------------------------------------
-- Functions the code calls
-- ---------------------------------------------------------------------------------------------

-- PackageServices.IsUniqueApplicationName: how many groups directly under the parent have the
-- name (0 when it is unique).
IF OBJECT_ID(N'[dbo].[IsDuplicateGroupName]', N'FN') IS NOT NULL
DROP FUNCTION [dbo].[IsDuplicateGroupName]
GO
CREATE FUNCTION [dbo].[IsDuplicateGroupName](@ParentID int, @Name nvarchar(255))
RETURNS int
AS
BEGIN
	RETURN (SELECT COUNT(*) FROM [dbo].[cstblGroupPackages] gp
		INNER JOIN [dbo].[cstblGroups] g ON g.[RowID] = gp.[MemberGroupCode]
		WHERE gp.[ParentGroupCode] = @ParentID AND g.[GroupName] = @Name)
END
GO

-- PackageServices.LocateApplicationIdByPackageCode: the application (group row, Properties 16)
-- at or below the group that holds a package with the code as package code or product code, or
-- 0 when there is none.
IF OBJECT_ID(N'[dbo].[LocateApplicationIdByPackageCode]', N'FN') IS NOT NULL
DROP FUNCTION [dbo].[LocateApplicationIdByPackageCode]
GO
CREATE FUNCTION [dbo].[LocateApplicationIdByPackageCode](@ParentID int, @PackageCode nvarchar(100))
RETURNS int
AS
BEGIN
	RETURN ISNULL((SELECT MIN(g.[RowID]) FROM [dbo].[cstblGroups] g
		INNER JOIN [dbo].[cstblGroupPackages] gp ON gp.[ParentGroupCode] = g.[RowID]
		INNER JOIN [dbo].[cstblPackage] p ON p.[RowID] = gp.[PkgRowID_]
		WHERE g.[Properties] = 16
			AND (p.[PackageCode] = @PackageCode OR p.[ProductCode] = @PackageCode)
			AND (g.[RowID] = @ParentID OR g.[RowID] IN (SELECT [Descendant] FROM [dbo].[ASGroupDescendants] WHERE [Ancestor] = @ParentID))), 0)
END
GO

-- PackageServices.IsPackageDeployable: the package's deployment types.
IF OBJECT_ID(N'[dbo].[PackageIsDeployable]', N'FN') IS NOT NULL
DROP FUNCTION [dbo].[PackageIsDeployable]
GO
CREATE FUNCTION [dbo].[PackageIsDeployable](@PkgRowID int)
RETURNS int
AS
BEGIN
	RETURN (SELECT COUNT(*) FROM [dbo].[ASCMDeploymentType] WHERE [Package] = @PkgRowID AND [GCRecord] IS NULL)
END
GO

-- PackageServices.IsGroupDeployable: deployment types of the packages at or below the group.
IF OBJECT_ID(N'[dbo].[GroupHasDeployablePackage]', N'FN') IS NOT NULL
DROP FUNCTION [dbo].[GroupHasDeployablePackage]
GO
CREATE FUNCTION [dbo].[GroupHasDeployablePackage](@GrpRowID int)
RETURNS int
AS
BEGIN
	RETURN (SELECT COUNT(*) FROM [dbo].[ASCMDeploymentType] dt
		INNER JOIN [dbo].[cstblGroupPackages] gp ON gp.[PkgRowID_] = dt.[Package]
		WHERE dt.[GCRecord] IS NULL
			AND (gp.[ParentGroupCode] = @GrpRowID OR gp.[ParentGroupCode] IN (SELECT [Descendant] FROM [dbo].[ASGroupDescendants] WHERE [Ancestor] = @GrpRowID)))
END
GO

-- PackageServices.DoesPackageHaveFixes, ASCMPackage: the package's fixable test results.
IF OBJECT_ID(N'[dbo].[PackageHasFixes]', N'FN') IS NOT NULL
DROP FUNCTION [dbo].[PackageHasFixes]
GO
CREATE FUNCTION [dbo].[PackageHasFixes](@PkgRowID int)
RETURNS int
AS
BEGIN
	RETURN (SELECT COUNT(*) FROM [dbo].[ASTestResult] WHERE [PkgRowID_] = @PkgRowID AND [IsFixable] > 0 AND [GCRecord] IS NULL)
END
GO

-- PackageServices.DoesGroupHaveFixes: fixable test results of the packages at or below the group.
IF OBJECT_ID(N'[dbo].[GroupHasFixes]', N'FN') IS NOT NULL
DROP FUNCTION [dbo].[GroupHasFixes]
GO
CREATE FUNCTION [dbo].[GroupHasFixes](@GrpRowID int)
RETURNS int
AS
BEGIN
	RETURN (SELECT COUNT(*) FROM [dbo].[ASTestResult] r
		INNER JOIN [dbo].[cstblGroupPackages] gp ON gp.[PkgRowID_] = r.[PkgRowID_]
		WHERE r.[IsFixable] > 0 AND r.[GCRecord] IS NULL
			AND (gp.[ParentGroupCode] = @GrpRowID OR gp.[ParentGroupCode] IN (SELECT [Descendant] FROM [dbo].[ASGroupDescendants] WHERE [Ancestor] = @GrpRowID)))
END
GO

-- ---------------------------------------------------------------------------------------------
-- Catalog
-- ---------------------------------------------------------------------------------------------

-- PackageServices.HasDuplicatePackageInCatalog: packages at or below the group that match every
-- criterion given (a NULL criterion is not checked; with none given nothing matches). Column 2
-- is the package row id, column 1 the package file.
IF OBJECT_ID(N'[dbo].[ASGetChildPackages]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetChildPackages]
GO
CREATE PROCEDURE [dbo].[ASGetChildPackages]
	@ParentID int,
	@PackageCode nvarchar(100) = NULL,
	@ProductCode nvarchar(100) = NULL,
	@ProductLanguage int = NULL,
	@ProductVersion nvarchar(100) = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT gp.[ParentGroupCode], p.[FileName], p.[RowID] AS [PkgRowID_]
	FROM [dbo].[cstblGroupPackages] gp
	INNER JOIN [dbo].[cstblPackage] p ON p.[RowID] = gp.[PkgRowID_]
	WHERE (gp.[ParentGroupCode] = @ParentID OR gp.[ParentGroupCode] IN (SELECT [Descendant] FROM [dbo].[ASGroupDescendants] WHERE [Ancestor] = @ParentID))
		AND (@PackageCode IS NOT NULL OR @ProductCode IS NOT NULL OR @ProductLanguage IS NOT NULL OR @ProductVersion IS NOT NULL)
		AND (@PackageCode IS NULL OR p.[PackageCode] = @PackageCode)
		AND (@ProductCode IS NULL OR p.[ProductCode] = @ProductCode)
		AND (@ProductLanguage IS NULL OR p.[ProductLanguage] = @ProductLanguage)
		AND (@ProductVersion IS NULL OR p.[ProductVersion] = @ProductVersion)
	ORDER BY p.[RowID]
END
GO

-- CatalogDataLayer.GetSnapshots: the OS snapshot packages (package type 1), in the column order
-- of ASCMPackage.GetColumnMappings.
IF OBJECT_ID(N'[dbo].[ASGetSnapshots]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetSnapshots]
GO
CREATE PROCEDURE [dbo].[ASGetSnapshots]
AS
BEGIN
	SET NOCOUNT ON
	SELECT [RowID], [PackageCode], [ProductCode], [ProductVersion], [UpgradeCode], [ProductName], [Manufacturer],
		[ProductLanguage], [FileName], [Comments], [ImportDate], [FileModifiedDate], [Flags], [DisplayedProductName],
		[OriginalMsiFileName], [SoftwareRepositoryFlag], [OriginalPackageLocation]
	FROM [dbo].[cstblPackage]
	WHERE [Flags] = 1
	ORDER BY [RowID]
END
GO

-- CatalogDataLayer.GetItems: the groups and packages below a group (with @Depth 0 only those
-- directly in it), in the member order of ASTestCenterTree. A package row has its row id in
-- PkgRowID_ and -1 in Member; a group row its row id in Member and 0 in PkgRowID_.
IF OBJECT_ID(N'[dbo].[ASGetTestCenterTree]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetTestCenterTree]
GO
CREATE PROCEDURE [dbo].[ASGetTestCenterTree]
	@ParentID int,
	@Depth int = -1
AS
BEGIN
	SET NOCOUNT ON
	SELECT gp.[ParentGroupCode] AS [Parent], g.[RowID] AS [Member], 0 AS [PkgRowID_], g.[GroupName] AS [Name],
		g.[Properties] AS [GType], CAST(NULL AS varbinary(max)) AS [Icon],
		CASE WHEN g.[Properties] = 16 THEN g.[RowID] ELSE 0 END AS [AppID],
		0 AS [Quality], 0 AS [AppCompat], 0 AS [MsixConversionCompat], 0 AS [Conflicts],
		0 AS [Virtualization], 0 AS [RemoteApp], 0 AS [WebApp], 0 AS [Risk]
	FROM [dbo].[cstblGroupPackages] gp
	INNER JOIN [dbo].[cstblGroups] g ON g.[RowID] = gp.[MemberGroupCode]
	WHERE gp.[ParentGroupCode] = @ParentID
		OR (@Depth <> 0 AND gp.[ParentGroupCode] IN (SELECT [Descendant] FROM [dbo].[ASGroupDescendants] WHERE [Ancestor] = @ParentID))
	UNION ALL
	SELECT gp.[ParentGroupCode], -1, p.[RowID], ISNULL(p.[DisplayedProductName], p.[ProductName]),
		ISNULL(p.[Flags], 0), CAST(NULL AS varbinary(max)), gp.[ParentGroupCode],
		dbo.ASTestState(p.[RowID], 3), dbo.ASTestState(p.[RowID], 0), dbo.ASTestState(p.[RowID], 7),
		dbo.ASTestState(p.[RowID], 2), dbo.ASTestState(p.[RowID], 5), dbo.ASTestState(p.[RowID], 4),
		dbo.ASTestState(p.[RowID], 8), dbo.ASTestState(p.[RowID], 6)
	FROM [dbo].[cstblGroupPackages] gp
	INNER JOIN [dbo].[cstblPackage] p ON p.[RowID] = gp.[PkgRowID_]
	WHERE gp.[ParentGroupCode] = @ParentID
		OR (@Depth <> 0 AND gp.[ParentGroupCode] IN (SELECT [Descendant] FROM [dbo].[ASGroupDescendants] WHERE [Ancestor] = @ParentID))
END
GO

-- ---------------------------------------------------------------------------------------------
-- Test center
-- ---------------------------------------------------------------------------------------------

-- TestEngineDataLayer (after saving results or fixes), PostUpgradeDataTransformer: the test
-- states of a package are worked out when they are read (ASTestState), so there is nothing to
-- store; the package's states are returned.
IF OBJECT_ID(N'[dbo].[sp_UpdatePackageTestState]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[sp_UpdatePackageTestState]
GO
CREATE PROCEDURE [dbo].[sp_UpdatePackageTestState]
	@PkgRowID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT @PkgRowID AS [PkgRowID_], dbo.ASTestState(@PkgRowID, 3) AS [Quality], dbo.ASTestState(@PkgRowID, 0) AS [AppCompat],
		dbo.ASTestState(@PkgRowID, 7) AS [MsixConversionCompat], dbo.ASTestState(@PkgRowID, 2) AS [Conflicts],
		dbo.ASTestState(@PkgRowID, 5) AS [Virtualization], dbo.ASTestState(@PkgRowID, 4) AS [RemoteApp],
		dbo.ASTestState(@PkgRowID, 8) AS [WebApp], dbo.ASTestState(@PkgRowID, 6) AS [Risk]
END
GO

-- PostUpgradeDataTransformer: records a virtualization (App-V readiness, test type 11) run of
-- the package, its blockers counted as errors.
IF OBJECT_ID(N'[dbo].[ASVRT_WriteTestRunStats]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASVRT_WriteTestRunStats]
GO
CREATE PROCEDURE [dbo].[ASVRT_WriteTestRunStats]
	@PkgRowID int,
	@UniqueID nvarchar(50)
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[ASTestRunStats] ([PkgRowID_], [TestType], [LastRunUTC], [TotalRan], [TotalErrors], [TotalWarnings],
		[TotalAutoResolved], [TestRunSignature], [TotalErrorsFixed], [TotalWarningsFixed], [StatType], [UserId], [SessionId], [OptimisticLockField])
	SELECT @PkgRowID, 11, GETUTCDATE(), 1, ISNULL(MAX([VirtualizationBlockers]), 0), 0,
		0, REPLACE(@UniqueID, '-', ''), 0, 0, 0, NULL, NULL, 0
	FROM [dbo].[cstblPackageProperties]
	WHERE [PkgRowID_] = @PkgRowID
END
GO

-- TestEngineDataLayer.GetTestResults: the package's test results (ASTestResult) and conflict
-- results (cstblConflictResults), in the member order of ASTestCenterResult.
IF OBJECT_ID(N'[dbo].[ASGetTestCenterResults]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetTestCenterResults]
GO
CREATE PROCEDURE [dbo].[ASGetTestCenterResults]
	@PkgRowID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT r.[PkgRowID_] AS [PkgID], r.[ResultTestType] AS [TestType], t.[TestIdInternal] AS [Rule],
		t.[TestBriefDescription] AS [Description], c.[Name] AS [Category], r.[ResultMessage] AS [Issue],
		CAST(NULL AS nvarchar(72)) AS [CARDRule], r.[ResultSeverity] AS [Severity], 0 AS [Flags],
		t.[TestIdExternal], ISNULL(t.[AvailableFixes], 0) AS [AvailableFixes], r.[Oid] AS [RowID],
		CAST(NULL AS nvarchar(255)) AS [TargetProductName]
	FROM [dbo].[ASTestResult] r
	LEFT OUTER JOIN [dbo].[ASTest] t ON t.[Oid] = r.[TestID]
	LEFT OUTER JOIN [dbo].[ASTestCategory] c ON c.[Oid] = t.[ParentCategory]
	WHERE r.[PkgRowID_] = @PkgRowID AND r.[GCRecord] IS NULL
	UNION ALL
	SELECT cr.[PkgRowID_], ISNULL(t.[TestType], 10), cr.[ACERule], ISNULL(a.[Description], t.[TestBriefDescription]),
		a.[Category], cr.[DisplayString], cr.[CARDRule], cr.[Category], ISNULL(cr.[Flags], 0),
		t.[TestIdExternal], ISNULL(t.[AvailableFixes], 0), cr.[RowID], cr.[TargetProductName]
	FROM [dbo].[cstblConflictResults] cr
	LEFT OUTER JOIN [dbo].[ASTest] t ON t.[TestIdInternal] = cr.[ACERule]
	LEFT OUTER JOIN [dbo].[cstblConflictACE] a ON a.[PkgRowID_] = cr.[PkgRowID_] AND a.[Name] = cr.[ACERule]
	WHERE cr.[PkgRowID_] = @PkgRowID
END
GO

-- TestEngineDataLayer.GetFixableAppCompatFailures: the package's results of application
-- compatibility tests: the test's columns in the order of ASTest.GetColumnMappings, then whether
-- the result can be fixed, its severity and message.
IF OBJECT_ID(N'[dbo].[sp_getPackageAppCompatResults]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[sp_getPackageAppCompatResults]
GO
CREATE PROCEDURE [dbo].[sp_getPackageAppCompatResults]
	@PkgRowID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT t.[TestType], t.[TestIdInternal], t.[TestIdExternal], t.[TestName], t.[TestBriefDescription], t.[TestDescription],
		t.[TestSource], t.[TestStatus], t.[TestFailureMessage], t.[TestHelpURL], t.[TestETR], t.[AvailableFixes],
		t.[DefaultFix], t.[IsBestPracticeACE], t.[ComplianceLevelId], t.[Oid],
		CASE WHEN r.[IsFixable] > 0 THEN 1 ELSE 0 END AS [IsFixable], r.[ResultSeverity], r.[ResultMessage]
	FROM [dbo].[ASTestResult] r
	INNER JOIN [dbo].[ASTest] t ON t.[Oid] = r.[TestID]
	WHERE r.[PkgRowID_] = @PkgRowID AND r.[GCRecord] IS NULL AND dbo.ASTestCategoryOf(r.[ResultTestType]) IN (0, 1)
END
GO

-- TestEngineDataLayer.GetPackageTestSummary: per test type of the package's latest test runs,
-- in the member order of ASPackageTestSummary (OverallAssessment: 6 errors, 4 warnings, 1 none).
IF OBJECT_ID(N'[dbo].[sp_GetPackageTestSummary]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[sp_GetPackageTestSummary]
GO
CREATE PROCEDURE [dbo].[sp_GetPackageTestSummary]
	@PkgRowID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT (SELECT MIN(c.[Name]) FROM [dbo].[ASTest] t INNER JOIN [dbo].[ASTestCategory] c ON c.[Oid] = t.[ParentCategory] WHERE t.[TestType] = s.[TestType]) AS [CategoryName],
		ISNULL(s.[TotalRan], 0) AS [TotalExecuted], ISNULL(s.[TotalErrors], 0) AS [TotalErrors], ISNULL(s.[TotalWarnings], 0) AS [TotalWarnings],
		(SELECT COUNT(*) FROM [dbo].[ASTestResult] r WHERE r.[PkgRowID_] = @PkgRowID AND r.[ResultTestType] = s.[TestType] AND r.[IsFixable] > 0 AND r.[GCRecord] IS NULL) AS [AutoFixable],
		(SELECT COUNT(DISTINCT x.[TestID]) FROM [dbo].[ASTestSupression] x INNER JOIN [dbo].[ASTest] t ON t.[Oid] = x.[TestID] WHERE x.[PkgRowID_] = @PkgRowID AND t.[TestType] = s.[TestType] AND x.[GCRecord] IS NULL) AS [Suppressed],
		CASE WHEN ISNULL(s.[TotalErrors], 0) > 0 THEN 6 WHEN ISNULL(s.[TotalWarnings], 0) > 0 THEN 4 ELSE 1 END AS [OverallAssessment],
		dbo.ASTestCategoryOf(s.[TestType]) AS [CategoryId], s.[TestType],
		CASE WHEN dbo.ASTestCategoryOf(s.[TestType]) = 5 THEN 1 ELSE 0 END AS [IsVirtualized],
		0 AS [Recommendation]
	FROM [dbo].[ASTestRunStats] s
	WHERE s.[PkgRowID_] = @PkgRowID AND s.[StatType] = 0 AND s.[GCRecord] IS NULL
		AND s.[LastRunUTC] = (SELECT MAX(l.[LastRunUTC]) FROM [dbo].[ASTestRunStats] l WHERE l.[PkgRowID_] = @PkgRowID AND l.[TestType] = s.[TestType] AND l.[StatType] = 0 AND l.[GCRecord] IS NULL)
	ORDER BY s.[TestType]
END
GO

-- TestEngineDataLayer.GetApplicationTestSummary: per application (group row, Properties 16),
-- package and test type, the package's test results, in the member order of ASGroupTestSummary
-- (Severity: the most severe result, 0 error, 1 warning, 2 information).
IF OBJECT_ID(N'[dbo].[sp_getGroupSummary]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[sp_getGroupSummary]
GO
CREATE PROCEDURE [dbo].[sp_getGroupSummary]
AS
BEGIN
	SET NOCOUNT ON
	SELECT g.[RowID] AS [ApplicationID], g.[GroupName] AS [Name],
		ISNULL((SELECT MIN(up.[ParentGroupCode]) FROM [dbo].[cstblGroupPackages] up WHERE up.[MemberGroupCode] = g.[RowID]), 0) AS [GroupID],
		p.[RowID] AS [PackageID], p.[ProductCode], COUNT(*) AS [Issues], MIN(r.[ResultSeverity]) AS [Severity],
		N'Test' AS [ResultType], r.[ResultTestType] AS [TestType], CAST(ISNULL(p.[Flags], 0) AS nvarchar(20)) AS [DeploymentType]
	FROM [dbo].[cstblGroups] g
	INNER JOIN [dbo].[cstblGroupPackages] gp ON gp.[ParentGroupCode] = g.[RowID]
	INNER JOIN [dbo].[cstblPackage] p ON p.[RowID] = gp.[PkgRowID_]
	INNER JOIN [dbo].[ASTestResult] r ON r.[PkgRowID_] = p.[RowID] AND r.[GCRecord] IS NULL
	WHERE g.[Properties] = 16
	GROUP BY g.[RowID], g.[GroupName], p.[RowID], p.[ProductCode], r.[ResultTestType], p.[Flags]
	ORDER BY g.[RowID], p.[RowID], r.[ResultTestType]
END
GO

-- TestEngineDataLayer.GetTestComplianceLevels, in the member order of ASTestCompliance.
IF OBJECT_ID(N'[dbo].[ASGetTestCenterComplianceLevels]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetTestCenterComplianceLevels]
GO
CREATE PROCEDURE [dbo].[ASGetTestCenterComplianceLevels]
AS
BEGIN
	SET NOCOUNT ON
	SELECT [OID], [Description], [Title], ISNULL([Active], 0) AS [Active], ISNULL([Default], 0) AS [Default], ISNULL([IsCustom], 0) AS [IsCustom]
	FROM [dbo].[ASTestComplianceLevels]
	ORDER BY [OID]
END
GO

-- TestEngineDataLayer.GetComplianceLevelTests: the tests of a compliance level, in the order of
-- ASTest.GetColumnMappings.
IF OBJECT_ID(N'[dbo].[ASGetTestCenterComplianceLevelTests]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetTestCenterComplianceLevelTests]
GO
CREATE PROCEDURE [dbo].[ASGetTestCenterComplianceLevelTests]
	@Level int
AS
BEGIN
	SET NOCOUNT ON
	SELECT [TestType], [TestIdInternal], [TestIdExternal], [TestName], [TestBriefDescription], [TestDescription], [TestSource],
		[TestStatus], [TestFailureMessage], [TestHelpURL], [TestETR], [AvailableFixes], [DefaultFix], [IsBestPracticeACE],
		[ComplianceLevelId], [Oid]
	FROM [dbo].[ASTest]
	WHERE [ComplianceLevelId] = @Level AND [GCRecord] IS NULL
	ORDER BY [Oid]
END
GO

-- CatalogDataLayer.GetSnapshotTests: the enabled application compatibility tests an OS snapshot
-- package can run, in the order of ASTest.GetColumnMappings.
IF OBJECT_ID(N'[dbo].[ASGetOSSnapshotTests]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetOSSnapshotTests]
GO
CREATE PROCEDURE [dbo].[ASGetOSSnapshotTests]
	@PkgRowID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT [TestType], [TestIdInternal], [TestIdExternal], [TestName], [TestBriefDescription], [TestDescription], [TestSource],
		[TestStatus], [TestFailureMessage], [TestHelpURL], [TestETR], [AvailableFixes], [DefaultFix], [IsBestPracticeACE],
		[ComplianceLevelId], [Oid]
	FROM [dbo].[ASTest]
	WHERE dbo.ASTestCategoryOf([TestType]) = 0 AND [TestStatus] = 1 AND [GCRecord] IS NULL
		AND EXISTS (SELECT 1 FROM [dbo].[cstblPackage] WHERE [RowID] = @PkgRowID AND [Flags] = 1)
	ORDER BY [Oid]
END
GO

-- ASGetOSSnapshotValidTests.ExecASGetOSSnapshotValidTests: the same tests as (PkgRowID, TestID).
IF OBJECT_ID(N'[dbo].[ASGetOSSnapshotValidTests]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetOSSnapshotValidTests]
GO
CREATE PROCEDURE [dbo].[ASGetOSSnapshotValidTests]
	@PkgRowID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT @PkgRowID AS [PkgRowID], [Oid] AS [TestID]
	FROM [dbo].[ASTest]
	WHERE dbo.ASTestCategoryOf([TestType]) = 0 AND [TestStatus] = 1 AND [GCRecord] IS NULL
		AND EXISTS (SELECT 1 FROM [dbo].[cstblPackage] WHERE [RowID] = @PkgRowID AND [Flags] = 1)
	ORDER BY [Oid]
END
GO

-- TestEngineDataLayer.GetTestProcedures: the stored procedure run for a test, per procedure type
-- (TestProcedureType: 0 Windows).
IF OBJECT_ID(N'[dbo].[ASGetTestProcedures]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetTestProcedures]
GO
CREATE PROCEDURE [dbo].[ASGetTestProcedures]
	@ProcedureType int
AS
BEGIN
	SET NOCOUNT ON
	SELECT [TestID], [ProcedureName] FROM [dbo].[ASTestProcedure] WHERE [ProcedureType] = @ProcedureType ORDER BY [OID]
END
GO

-- TestEngineDataLayer.GetTestResultsFromSProc (tests whose internal id ends in 58, 59, 60): one
-- row per finding on the package's PE files (cstblPEBasicData), 1 in the first column for an
-- error, the message in the second. Installer: 16-bit files on a 64-bit system. Driver: unsigned
-- native (driver) files. Application: 64-bit files on a 32-bit system.
IF OBJECT_ID(N'[dbo].[sp_assdb_ValidateInstaller]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[sp_assdb_ValidateInstaller]
GO
CREATE PROCEDURE [dbo].[sp_assdb_ValidateInstaller]
	@PkgRowID int,
	@OsVersion nvarchar(255) = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT 1 AS [Error], [Name] + N' is a 16-bit program, which cannot run on ' + ISNULL(@OsVersion, N'a 64-bit system') AS [Issue]
	FROM [dbo].[cstblPEBasicData]
	WHERE [PkgRowId_] = @PkgRowID AND [Is16Bit] = 1 AND ISNULL(@OsVersion, N'64') LIKE N'%64%'
END
GO

IF OBJECT_ID(N'[dbo].[sp_assdb_ValidateDriver]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[sp_assdb_ValidateDriver]
GO
CREATE PROCEDURE [dbo].[sp_assdb_ValidateDriver]
	@PkgRowID int,
	@OsVersion nvarchar(255) = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT 1 AS [Error], [Name] + N' is an unsigned driver' AS [Issue]
	FROM [dbo].[cstblPEBasicData]
	WHERE [PkgRowId_] = @PkgRowID AND [SubSystem] = N'Native' AND ISNULL([IsSigned], 0) = 0
END
GO

IF OBJECT_ID(N'[dbo].[sp_assdb_ValidateApplication]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[sp_assdb_ValidateApplication]
GO
CREATE PROCEDURE [dbo].[sp_assdb_ValidateApplication]
	@PkgRowID int,
	@OsVersion nvarchar(255) = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT 1 AS [Error], [Name] + N' is a 64-bit program, which cannot run on ' + @OsVersion AS [Issue]
	FROM [dbo].[cstblPEBasicData]
	WHERE [PkgRowId_] = @PkgRowID AND [Architecture] LIKE N'%64%' AND @OsVersion IS NOT NULL AND @OsVersion NOT LIKE N'%64%'
END
GO

-- ---------------------------------------------------------------------------------------------
-- Mobile tests: feature sets (ASCMFeatureSet: SetType 1 device, 2 operating system, 3 package,
-- 4 enterprise policy), their features (ASCMFeature) and feature definitions
-- ---------------------------------------------------------------------------------------------

-- The mobile tests of a test category (and of a feature definition), in the order of
-- ASMobileTest.GetColumnMappingsEx.
IF OBJECT_ID(N'[dbo].[ASGetTestCenterMobileTestsByParentCategoryID]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[ASGetTestCenterMobileTestsByParentCategoryID]
GO
CREATE PROCEDURE [dbo].[ASGetTestCenterMobileTestsByParentCategoryID]
	@ParentCategoryID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT [TestType], [TestIdInternal], [TestIdExternal], [TestName], [TestBriefDescription], [TestDescription], [TestSource],
		[TestStatus], [TestFailureMessage], [TestHelpURL], [TestETR], [AvailableFixes], [DefaultFix], [IsBestPracticeACE],
		[ComplianceLevelId], [Oid], [ParentCategory] AS [ParentCategoryId]
	FROM [dbo].[ASTest]
	WHERE [ParentCategory] = @ParentCategoryID AND [GCRecord] IS NULL
	ORDER BY [Oid]
END
GO

IF OBJECT_ID(N'[dbo].[assp_MobileGetMasterTestByFeatureDefinitionID]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetMasterTestByFeatureDefinitionID]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetMasterTestByFeatureDefinitionID]
	@FeatureDefinitionID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT t.[TestType], t.[TestIdInternal], t.[TestIdExternal], t.[TestName], t.[TestBriefDescription], t.[TestDescription], t.[TestSource],
		t.[TestStatus], t.[TestFailureMessage], t.[TestHelpURL], t.[TestETR], t.[AvailableFixes], t.[DefaultFix], t.[IsBestPracticeACE],
		t.[ComplianceLevelId], t.[Oid], t.[ParentCategory] AS [ParentCategoryId]
	FROM [dbo].[ASTest] t
	INNER JOIN [dbo].[ASTestFeatureDefinition] tf ON tf.[TestID] = t.[Oid]
	WHERE tf.[FeatureDefinitionID] = @FeatureDefinitionID AND t.[GCRecord] IS NULL
	ORDER BY t.[Oid]
END
GO

-- The feature definitions a mobile test checks, in the member order of ASCMFeatureDefinition.
IF OBJECT_ID(N'[dbo].[assp_MobileGetMasterFeatureDefinitionsByTestID]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetMasterFeatureDefinitionsByTestID]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetMasterFeatureDefinitionsByTestID]
	@TestID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT d.[OID] AS [FeatureDefinitionID], d.[Name], d.[Description], ISNULL(d.[FeatureDefinitionTypeID], 0) AS [FeatureDefinitionTypeID]
	FROM [dbo].[ASCMFeatureDefinition] d
	INNER JOIN [dbo].[ASTestFeatureDefinition] tf ON tf.[FeatureDefinitionID] = d.[OID]
	WHERE tf.[TestID] = @TestID
	ORDER BY d.[OID]
END
GO

-- PackageServices (custom feature rows name their feature; the id is looked up here), in the
-- order of ASCMFeatureDefinition.GetColumnMappings.
IF OBJECT_ID(N'[dbo].[assp_MobileGetDefinedFeatures]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetDefinedFeatures]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetDefinedFeatures]
AS
BEGIN
	SET NOCOUNT ON
	SELECT [OID] AS [FeatureDefinitionID], [Name], [Description] FROM [dbo].[ASCMFeatureDefinition] ORDER BY [OID]
END
GO

-- The features of a feature set, in the member order of ASCMFeature (FeatureID is the feature
-- definition's id).
IF OBJECT_ID(N'[dbo].[assp_MobileGetFeaturesForFeatureSet]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetFeaturesForFeatureSet]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetFeaturesForFeatureSet]
	@FeatureSetID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT d.[OID] AS [FeatureID], d.[Name] AS [FeatureName], f.[FeatureListValue], d.[Description] AS [FeatureDescription]
	FROM [dbo].[ASCMFeature] f
	INNER JOIN [dbo].[ASCMFeatureDefinition] d ON d.[OID] = f.[FeatureDefinitionID]
	WHERE f.[FeatureSetID] = @FeatureSetID
	ORDER BY f.[OID]
END
GO

IF OBJECT_ID(N'[dbo].[assp_MobileGetFeaturesForDevice]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetFeaturesForDevice]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetFeaturesForDevice]
	@DeviceID int
AS
BEGIN
	SET NOCOUNT ON
	EXEC [dbo].[assp_MobileGetFeaturesForFeatureSet] @DeviceID
END
GO

-- Devices, operating systems and enterprise policies (all, or the one with the id), in the order
-- of ASCMMobileBase.GetColumnMappings; the operating systems in the member order of
-- ASCMMobileOperatingSystem, whose first member is PkgRowID_.
IF OBJECT_ID(N'[dbo].[assp_MobileGetDevicesByID]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetDevicesByID]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetDevicesByID]
	@DeviceID int = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT [Oid] AS [OID], [Vendor], [Name], [Version], [Description]
	FROM [dbo].[ASCMFeatureSet]
	WHERE [SetType] = 1 AND (@DeviceID IS NULL OR [Oid] = @DeviceID) AND [GCRecord] IS NULL
	ORDER BY [Oid]
END
GO

IF OBJECT_ID(N'[dbo].[assp_MobileGetDevices]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetDevices]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetDevices]
	@Vendor nvarchar(50) = NULL,
	@Name nvarchar(250) = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT [PkgRowID_], [Oid] AS [OID], [Vendor], [Name], [Version], [Description]
	FROM [dbo].[ASCMFeatureSet]
	WHERE [SetType] = 1 AND (@Vendor IS NULL OR [Vendor] = @Vendor) AND (@Name IS NULL OR [Name] = @Name) AND [GCRecord] IS NULL
	ORDER BY [Oid]
END
GO

IF OBJECT_ID(N'[dbo].[assp_MobileGetOperatingSystems]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetOperatingSystems]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetOperatingSystems]
	@Vendor nvarchar(50) = NULL,
	@Name nvarchar(250) = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT [PkgRowID_], [Oid] AS [OID], [Vendor], [Name], [Version], [Description]
	FROM [dbo].[ASCMFeatureSet]
	WHERE [SetType] = 2 AND (@Vendor IS NULL OR [Vendor] = @Vendor) AND (@Name IS NULL OR [Name] = @Name) AND [GCRecord] IS NULL
	ORDER BY [Oid]
END
GO

IF OBJECT_ID(N'[dbo].[assp_MobileGetEnterprisePoliciesByID]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetEnterprisePoliciesByID]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetEnterprisePoliciesByID]
	@PolicyID int = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT [Oid] AS [OID], [Vendor], [Name], [Version], [Description]
	FROM [dbo].[ASCMFeatureSet]
	WHERE [SetType] = 4 AND (@PolicyID IS NULL OR [Oid] = @PolicyID) AND [GCRecord] IS NULL
	ORDER BY [Oid]
END
GO

IF OBJECT_ID(N'[dbo].[assp_MobileGetEnterprisePolicies]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetEnterprisePolicies]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetEnterprisePolicies]
	@Vendor nvarchar(50) = NULL,
	@Name nvarchar(250) = NULL
AS
BEGIN
	SET NOCOUNT ON
	SELECT [PkgRowID_], [Oid] AS [OID], [Vendor], [Name], [Version], [Description]
	FROM [dbo].[ASCMFeatureSet]
	WHERE [SetType] = 4 AND (@Vendor IS NULL OR [Vendor] = @Vendor) AND (@Name IS NULL OR [Name] = @Name) AND [GCRecord] IS NULL
	ORDER BY [Oid]
END
GO

-- The mobile test categories of each vendor's operating system (a category belongs to the
-- feature set whose VendorCode is its CategoryInternalId), in the order of
-- ASCMMobileTestCategory.GetColumnMappings.
IF OBJECT_ID(N'[dbo].[assp_MobileGetTestCategories]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetTestCategories]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetTestCategories]
AS
BEGIN
	SET NOCOUNT ON
	SELECT fs.[Oid] AS [FeatureSetOID], fs.[VendorCode], c.[Oid] AS [TestCategoryOID], c.[Name], c.[CategoryDescription], c.[CategoryInternalId]
	FROM [dbo].[ASTestCategory] c
	INNER JOIN [dbo].[ASCMFeatureSet] fs ON fs.[VendorCode] = c.[CategoryInternalId] AND fs.[SetType] = 2 AND fs.[GCRecord] IS NULL
	WHERE c.[GCRecord] IS NULL
	ORDER BY fs.[Oid], c.[DisplayOrder], c.[Oid]
END
GO

-- The operating systems a device supports (its features that link one), in the order of
-- ASCMobileOperatingSystemFromFeature.GetColumnMappings; FeatureID is the operating system's id.
IF OBJECT_ID(N'[dbo].[assp_MobileGetOSFeaturesForDevice]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetOSFeaturesForDevice]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetOSFeaturesForDevice]
	@DeviceID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT os.[Oid] AS [FeatureID], os.[Name] AS [FeatureName], os.[Version] AS [FeatureListValue], os.[Description] AS [FeatureDescription],
		f.[FeatureDefinitionID], os.[VendorCode]
	FROM [dbo].[ASCMFeature] f
	INNER JOIN [dbo].[ASCMFeatureSet] os ON os.[Oid] = f.[LinkedFeatureSetID] AND os.[SetType] = 2 AND os.[GCRecord] IS NULL
	WHERE f.[FeatureSetID] = @DeviceID
	ORDER BY os.[VendorCode], os.[Oid]
END
GO

-- The features of the operating systems a device supports, in the order of
-- ASCMMergedFeature.GetColumnMappings.
IF OBJECT_ID(N'[dbo].[assp_MobileGetMergedDeviceOSFeatureList]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetMergedDeviceOSFeatureList]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetMergedDeviceOSFeatureList]
	@DeviceID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT os.[Oid] AS [OperatingSystemID], d.[Name] AS [FeatureName], osf.[FeatureListValue], d.[Description] AS [FeatureDescription],
		d.[OID] AS [FeatureID], os.[VendorCode]
	FROM [dbo].[ASCMFeature] link
	INNER JOIN [dbo].[ASCMFeatureSet] os ON os.[Oid] = link.[LinkedFeatureSetID] AND os.[SetType] = 2 AND os.[GCRecord] IS NULL
	INNER JOIN [dbo].[ASCMFeature] osf ON osf.[FeatureSetID] = os.[Oid]
	INNER JOIN [dbo].[ASCMFeatureDefinition] d ON d.[OID] = osf.[FeatureDefinitionID]
	WHERE link.[FeatureSetID] = @DeviceID
	ORDER BY os.[VendorCode], os.[Oid], osf.[OID]
END
GO

-- The devices an enterprise policy names, in the order of
-- ASCMobileOperatingSystemFromFeature.GetColumnMappings; FeatureID is the device's id.
IF OBJECT_ID(N'[dbo].[assp_MobileGetDeviceFeaturesForEnterprisePolicy]', N'P') IS NOT NULL
DROP PROCEDURE [dbo].[assp_MobileGetDeviceFeaturesForEnterprisePolicy]
GO
CREATE PROCEDURE [dbo].[assp_MobileGetDeviceFeaturesForEnterprisePolicy]
	@PolicyID int
AS
BEGIN
	SET NOCOUNT ON
	SELECT dev.[Oid] AS [FeatureID], dev.[Name] AS [FeatureName], f.[FeatureListValue], dev.[Description] AS [FeatureDescription],
		f.[FeatureDefinitionID], dev.[VendorCode]
	FROM [dbo].[ASCMFeature] f
	INNER JOIN [dbo].[ASCMFeatureSet] dev ON dev.[Oid] = f.[LinkedFeatureSetID] AND dev.[SetType] = 1 AND dev.[GCRecord] IS NULL
	WHERE f.[FeatureSetID] = @PolicyID
	ORDER BY dev.[VendorCode], dev.[Oid]
END
GO
