using System.Windows;

namespace BrimeRixGui
{
    public partial class App : Application
    {
    }
}
