using System.Collections.Generic;
using System.Linq;

using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Turns user filter criteria into one DevExpress criteria that always also limits the package
    /// type and the VirusTotal score.
    /// </summary>
    public static class PackageFeedSearchCriteriaBuilder
    {
        private static IEnumerable<CriteriaOperator> SupportCriteriaOperators
        {
            get
            {
                // A new list is built on each access. It allows only the five listed types, and
                // BinaryOperator's default equality requires VirusTotalScore to be 0.
                return new List<CriteriaOperator>
                {
                    new InOperator("Type", new List<string>() { "MSI", "Legacy", "MSU", "PKG", "DMG" }),
                    new BinaryOperator("VirusTotalScore", 0)
                };
            }
        }

        public static CriteriaOperator Build(FilterCriteria[] searchCriteria)
        {
            // Only criteria passing IsValid (name set, value at least three characters) become
            // Contains filters; the others are dropped. Example: ProductName "Acrobat" and
            // Manufacturer "ab" give Contains(ProductName, 'Acrobat') And Type In(...) And
            // VirusTotalScore = 0. With no valid criteria, the two fixed filters remain.
            return searchCriteria.Where(c => c.IsValid()).
                Select(BuildContainsOperator).Concat(SupportCriteriaOperators).BuildCriteriaOperator();
        }

        private static CriteriaOperator BuildContainsOperator(FilterCriteria criteria)
        {
            return new FunctionOperator(FunctionOperatorType.Contains, new OperandProperty(criteria.Name), new OperandValue(criteria.Value));
        }

        private static CriteriaOperator BuildCriteriaOperator(this IEnumerable<CriteriaOperator> operands)
        {
            return GroupOperator.Combine(GroupOperatorType.And, operands);
        }
    }
}
