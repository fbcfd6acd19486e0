-- The test definitions a new catalog starts with, each written only when it is missing.
-- Test sets (ASTestSet) under the names the code reads: the test package builds its operating
-- system and browser test lists from the categories of "Operating System Compatibility" and
-- "Browser Compatibility", whose CategoryInternalId is the number of the rule set (eRuleSet) the
-- category stands for; the Windows Installer validation and conflict tests sit in "Best Practices"
-- and "Application Conflicts". Tests (ASTest, TestType the number of the TestType member) are
-- enabled:
--  * the operating system tests are the catalog's own stored-procedure checks
--    (TestEngineDataLayer.GetTestResultsFromSProc: an internal id ending in 58 checks the
--    installer, 59 the drivers, 60 the applications, against the system of the test type); their
--    failures offer the basic fix, which the operating system rules engine makes;
--  * the others are run by the engines the test harness hands them to: Windows Installer
--    validation (ICEs, by name), the conflict solver and the browser tests; they offer no fix.
-- They all belong to the one compliance level a new catalog has, its default and active one.

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASTestComplianceLevels] WHERE [Default] = 1)
INSERT INTO [dbo].[ASTestComplianceLevels] ([Description], [Title], [Active], [Default], [IsCustom])
VALUES (N'The tests a new catalog holds.', N'Default', 1, 1, 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASTestSet] WHERE [Name] = N'Operating System Compatibility')
INSERT INTO [dbo].[ASTestSet] ([Name], [OptimisticLockField]) VALUES (N'Operating System Compatibility', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASTestSet] WHERE [Name] = N'Browser Compatibility')
INSERT INTO [dbo].[ASTestSet] ([Name], [OptimisticLockField]) VALUES (N'Browser Compatibility', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASTestSet] WHERE [Name] = N'Best Practices')
INSERT INTO [dbo].[ASTestSet] ([Name], [OptimisticLockField]) VALUES (N'Best Practices', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASTestSet] WHERE [Name] = N'Application Conflicts')
INSERT INTO [dbo].[ASTestSet] ([Name], [OptimisticLockField]) VALUES (N'Application Conflicts', 0)
GO

INSERT INTO [dbo].[ASTestCategory] ([Name], [CategoryDescription], [CategoryInternalId], [ParentTestSet], [DisplayOrder], [OptimisticLockField])
SELECT c.[Name], c.[Name], c.[InternalId], s.[OID], c.[DisplayOrder], 0
FROM (SELECT N'Operating System Compatibility' AS [TestSet], N'Windows 7 64-bit' AS [Name], N'2' AS [InternalId], 1 AS [DisplayOrder]
	UNION ALL SELECT N'Operating System Compatibility', N'Windows Server 2008 R2', N'3', 2
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 8.1 64-bit', N'11', 3
	UNION ALL SELECT N'Operating System Compatibility', N'Windows Server 2012 R2', N'12', 4
	UNION ALL SELECT N'Operating System Compatibility', N'Windows Server 2016', N'39', 5
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1703 32-bit', N'203', 6
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1703 64-bit', N'204', 7
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1709 32-bit', N'205', 8
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1709 64-bit', N'206', 9
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1803 32-bit', N'207', 10
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1803 64-bit', N'208', 11
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1809 32-bit', N'23', 12
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1809 64-bit', N'24', 13
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1903 32-bit', N'209', 14
	UNION ALL SELECT N'Operating System Compatibility', N'Windows 10 1903 64-bit', N'210', 15
	UNION ALL SELECT N'Browser Compatibility', N'Internet Explorer 8', N'4', 1
	UNION ALL SELECT N'Browser Compatibility', N'Internet Explorer 9', N'5', 2
	UNION ALL SELECT N'Browser Compatibility', N'Internet Explorer 10', N'8', 3
	UNION ALL SELECT N'Browser Compatibility', N'Internet Explorer 11', N'13', 4
	UNION ALL SELECT N'Browser Compatibility', N'Microsoft Edge', N'34', 5
	UNION ALL SELECT N'Best Practices', N'Windows Installer Internal Consistency Evaluators', N'ICE', 1
	UNION ALL SELECT N'Application Conflicts', N'Windows Installer Conflicts', N'ACE', 1) c
INNER JOIN [dbo].[ASTestSet] s ON s.[Name] = c.[TestSet]
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[ASTestCategory] x WHERE x.[ParentTestSet] = s.[OID] AND x.[CategoryInternalId] = c.[InternalId])
GO

-- Operating system tests: three per category; the internal id is the category's two digits and
-- the check's (Windows 8.1 and Server 2012 R2 take 07 and 08, which GetOsVersion reads as the
-- 6.3 systems), the external id the same with "AC" before it.
INSERT INTO [dbo].[ASTest] ([TestType], [TestIdInternal], [TestIdExternal], [TestName], [TestBriefDescription], [TestDescription], [TestSource],
	[TestStatus], [TestFailureMessage], [TestETR], [AvailableFixes], [DefaultFix], [ParentCategory], [IsBestPracticeACE], [ComplianceLevelId], [OptimisticLockField])
SELECT o.[TestType], CONCAT(o.[Digits], k.[Check]), CONCAT(N'AC', o.[Digits], k.[Check]), CONCAT(k.[Name], N' on ', c.[Name]), CONCAT(k.[Brief], c.[Name], N').'), k.[Description],
	c.[Name], 1, k.[Failure], 0, 1, 1, c.[OID], 0, (SELECT MIN([OID]) FROM [dbo].[ASTestComplianceLevels] WHERE [Default] = 1), 0
FROM (SELECT 4 AS [TestType], N'2' AS [RuleSet], N'01' AS [Digits]
	UNION ALL SELECT 5, N'3', N'02'
	UNION ALL SELECT 9, N'11', N'07'
	UNION ALL SELECT 19, N'12', N'08'
	UNION ALL SELECT 60, N'39', N'03'
	UNION ALL SELECT 64, N'203', N'10'
	UNION ALL SELECT 68, N'204', N'11'
	UNION ALL SELECT 65, N'205', N'12'
	UNION ALL SELECT 69, N'206', N'13'
	UNION ALL SELECT 66, N'207', N'14'
	UNION ALL SELECT 70, N'208', N'15'
	UNION ALL SELECT 40, N'23', N'16'
	UNION ALL SELECT 41, N'24', N'17'
	UNION ALL SELECT 71, N'209', N'18'
	UNION ALL SELECT 72, N'210', N'19') o
INNER JOIN [dbo].[ASTestCategory] c ON c.[CategoryInternalId] = o.[RuleSet]
INNER JOIN [dbo].[ASTestSet] s ON s.[OID] = c.[ParentTestSet] AND s.[Name] = N'Operating System Compatibility'
CROSS JOIN (SELECT N'58' AS [Check], N'16-bit programs' AS [Name], N'The programs of the package are checked for 16-bit programs, which a 64-bit system cannot run (' AS [Brief],
		N'Checks the executable files recorded for the package for 16-bit programs; a 64-bit system has no 16-bit subsystem.' AS [Description],
		N'The package holds a 16-bit program.' AS [Failure]
	UNION ALL SELECT N'59', N'Unsigned drivers', N'The drivers of the package are checked for a missing signature (',
		N'Checks the native (driver) files recorded for the package for a missing signature; the system loads signed drivers only.',
		N'The package holds an unsigned driver.'
	UNION ALL SELECT N'60', N'64-bit programs', N'The programs of the package are checked for 64-bit programs, which a 32-bit system cannot run (',
		N'Checks the executable files recorded for the package for 64-bit programs, which a 32-bit system cannot run.',
		N'The package holds a 64-bit program.') k
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[ASTest] t WHERE t.[TestIdInternal] = CONCAT(o.[Digits], k.[Check]))
GO

-- Tests run by the engines: the ICEs by their names (the list GetICEsConfiguredToRun gives), the
-- conflict checks of one package against others, and a page check per browser.
INSERT INTO [dbo].[ASTest] ([TestType], [TestIdInternal], [TestIdExternal], [TestName], [TestBriefDescription], [TestDescription], [TestSource],
	[TestStatus], [TestFailureMessage], [TestETR], [AvailableFixes], [DefaultFix], [ParentCategory], [IsBestPracticeACE], [ComplianceLevelId], [OptimisticLockField])
SELECT e.[TestType], e.[Id], e.[Id], e.[Name], e.[Brief], e.[Brief], c.[Name], 1, e.[Brief], 0, 0, 0, c.[OID], 0,
	(SELECT MIN([OID]) FROM [dbo].[ASTestComplianceLevels] WHERE [Default] = 1), 0
FROM (SELECT 1 AS [TestType], N'ICE' AS [Category], N'ICE03' AS [Id], N'ICE03' AS [Name], N'Checks the data of each column and its foreign key references.' AS [Brief]
	UNION ALL SELECT 1, N'ICE', N'ICE04', N'ICE04', N'Checks the sequence numbers of the files against the last sequence numbers of the Media table.'
	UNION ALL SELECT 1, N'ICE', N'ICE08', N'ICE08', N'Checks the ComponentId column of the Component table for a GUID used twice.'
	UNION ALL SELECT 1, N'ICE', N'ICE09', N'ICE09', N'Checks that the components installed into the system folder are permanent.'
	UNION ALL SELECT 10, N'ACE', N'CNF01', N'Component conflicts', N'Another package installs a component with the same ComponentId and different resources.'
	UNION ALL SELECT 10, N'ACE', N'CNF02', N'File conflicts', N'Another package installs a file of the same name to the same folder from a different component.'
	UNION ALL SELECT 10, N'ACE', N'CNF03', N'Registry conflicts', N'Another package writes the same registry value with different data.'
	UNION ALL SELECT 6, N'4', N'BRW04', N'Pages in Internet Explorer 8', N'The pages of the web application load in Internet Explorer 8.'
	UNION ALL SELECT 7, N'5', N'BRW05', N'Pages in Internet Explorer 9', N'The pages of the web application load in Internet Explorer 9.'
	UNION ALL SELECT 16, N'8', N'BRW08', N'Pages in Internet Explorer 10', N'The pages of the web application load in Internet Explorer 10.'
	UNION ALL SELECT 34, N'13', N'BRW13', N'Pages in Internet Explorer 11', N'The pages of the web application load in Internet Explorer 11.'
	UNION ALL SELECT 47, N'34', N'BRW34', N'Pages in Microsoft Edge', N'The pages of the web application load in Microsoft Edge.') e
INNER JOIN [dbo].[ASTestCategory] c ON c.[CategoryInternalId] = e.[Category]
INNER JOIN [dbo].[ASTestSet] s ON s.[OID] = c.[ParentTestSet] AND s.[Name] IN (N'Best Practices', N'Application Conflicts', N'Browser Compatibility')
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[ASTest] t WHERE t.[TestIdInternal] = e.[Id])
GO
