/*
 * A tree node for one repository resource, created by folder nodes as they load. It keeps the
 * resource and shows its name, and unlike folder nodes it passes false as the base's second
 * argument.
 */
using Bobasoft;
using PD.Outputs.Remote.EasyDita;

namespace ProcessDocumentor.Metro.Dialogs.EasyDita
{
    public class RepositoryResourceViewModel : TreeViewItemViewModel
    {
        private string _name;

        private IEasyDitaProvider _provider;

        public RepositoryResourceViewModel(IEasyDitaProvider provider, RepositoryResource resource, TreeViewItemViewModel parent)
            : base(parent, false)
        {
            _provider = provider;
            this.Resource = resource;
            this.Name = resource.Name;
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public RepositoryResource Resource { get; set; }
    }
}
