/*
 * Holds one publish option: its label, checked state and the branch it selects.
 */
namespace VALNOTEC.Client
{
    public class SaveAsType
    {
        public string Content { get; set; }

        public bool IsChecked { get; set; }

        public SaveAsWayType SaveAsWay { get; set; }
    }
}
