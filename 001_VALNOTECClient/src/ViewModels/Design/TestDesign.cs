/*
 * Empty class with only a parameterless constructor and no members.
 */
namespace VALNOTEC.Client.ViewModels.Design
{
    class TestDesign
    {
        public TestDesign()
        {

        }
    }
}
