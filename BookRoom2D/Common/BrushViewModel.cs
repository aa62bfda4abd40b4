using System.Windows.Media;

namespace BookRoom2D.Common
{
    /// <summary>
    /// A named brush. Equality uses BrushName only, so a name-only instance finds the matching
    /// item of a ComboBrushPicker.
    /// </summary>
    public class BrushViewModel
    {
        public Brush Brush { get; set; }
        public string BrushName { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (GetType() != obj.GetType()) return false;
            if (((BrushViewModel)obj).BrushName == this.BrushName)
                return true;
            return false;
        }
    }
}
