/*
 * Carries the options for one run: how many sensors, single or range matching of the found device
 * ID, and the IDs to write.
 */
using F500BacNetEvaluation.Forms;

namespace F500BacNetEvaluation.Helper
{
    public struct AssignerSettings
    {
        public int Count { get; set; }
        public Mode SearchMode { get; set; }
        public Mode AssignMode { get; set; }
        public int SearchId { get; set; }
        public int SearchFrom { get; set; }
        public int SearchTo { get; set; }
        public int AssignId { get; set; }
        public int AssignFrom { get; set; }
        public int AssignTo { get; set; }
    }
}
