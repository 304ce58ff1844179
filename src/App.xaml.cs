using System.Windows;

namespace database.tools.dev
{
    public partial class App : Application
    {
    }
}
