/*
 * Wraps a single ASUpdateType value under the Update property.
 */
namespace AdminStudio.Utilities.Model
{
    public class AdminStudioUpdateOptions
    {
        private ASUpdateType update;

        public ASUpdateType Update { get => update; set => update = value; }
    }
}
