// Stand-in for Autodesk Inventor's API: what the Design Report page reads besides the rest, an occurrence's range box
// in the assembly and the camera's extents.
namespace Inventor
{
    public partial class ComponentOccurrence
    {
        /// <summary>The placed document's range box moved by the occurrence's placement (assembly space, cm).</summary>
        public Box RangeBox
        {
            get { return Definition.RangeBox.Transformed(Transformation); }
        }
    }

    public partial class Camera
    {
        private double _extentWidth;
        private double _extentHeight;

        /// <summary>The width and height of the model space the view shows (cm); nothing is rendered.</summary>
        public void SetExtents(double Width, double Height)
        {
            _extentWidth = Width;
            _extentHeight = Height;
        }
    }
}
