/*
 * Pairs an int test id with a settable procedure name.
 */
namespace AdminStudio.SCCM.Model.Interfaces
{
    public interface IASTestProcedure
    {
        int TestID { get; set; }

        string ProcedureName { get; set; }
    }
}
