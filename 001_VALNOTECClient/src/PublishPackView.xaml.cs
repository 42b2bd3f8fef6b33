/*
 * Code-behind for the publish pack view that only loads its markup.
 */
namespace VALNOTEC.Client
{
    /// <summary>
    /// PublishPackView.xaml 的交互逻辑
    /// </summary>
    public partial class PublishPackView
    {
        public PublishPackView()
        {
            InitializeComponent();
        }
    }
}
