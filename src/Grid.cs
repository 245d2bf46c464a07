using System;
using System.Collections.Generic;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// A model's setting-out grid: named lines and named levels.
    /// </summary>
    [Serializable]
    public class Grid
    {
        public Grid()
        {
            GridLevels = new Dictionary<string, double>();
            Lines = new List<GridLine>();
        }

        public Dictionary<string, double> GridLevels { get; private set; }
        public List<GridLine> Lines { get; private set; }
        public double CurrentLevel { get; set; }

        public void AddGridLine(string name, Vector3 start, Vector3 end)
        {
            Lines.Add(new GridLine { Name = name, Start = start, End = end });
        }
    }

    /// <summary>
    /// One named grid line.
    /// </summary>
    [Serializable]
    public class GridLine
    {
        public string Name { get; set; }
        public Vector3 Start { get; set; }
        public Vector3 End { get; set; }
    }

    /// <summary>
    /// A clash found in the model, marked at a position.
    /// </summary>
    [Serializable]
    public class StruWalkerClash
    {
        public enum ClashType { Hard, Soft, FlyingFitting, Member }

        public StruWalkerClash(ClashType type, Vector3 position)
        {
            Type = type;
            Position = position;
        }

        public ClashType Type { get; private set; }
        public Vector3 Position { get; private set; }
    }
}
