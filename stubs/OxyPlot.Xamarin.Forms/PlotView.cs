// Stand-in for the OxyPlot.Xamarin.Forms package (not served): a view that holds an OxyPlot.Core
// PlotModel. Nothing is drawn; a host reads the model's series.
using OxyPlot;
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View
    {
        public PlotModel Model { get; set; }
    }
}
