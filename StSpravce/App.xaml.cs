using System.Windows;

namespace StSpravce
{
    public partial class App : Application { }
}
