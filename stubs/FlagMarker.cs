// Stand-in for the flag marker control of the maker's application controls library, which no
// package registry serves: a plain WPF UserControl, which is all that the library renders.
using System.Windows.Controls;

namespace Thorsis.AppConstructionKit.AppControls
{
	public class FlagMarker : UserControl
	{
	}
}
