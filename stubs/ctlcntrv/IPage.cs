// Stand-in for the Control Center host's page interface: the members that the host calls on a
// page. Not the host's own code.
namespace ControlCenter
{
    public interface IPage
    {
        string GetId();
        string GetName();
        void Initialize(DataSource ds);
        void OnActivated(IPage lastPage);
        bool WillActivate();
        bool IsChangePossible(ref object page);
        PagePresenter GetPresenter();
    }
}
