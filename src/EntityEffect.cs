/*
 * Pairs a System.Drawing colour with a float transparency value.
 */
using System.Drawing;
using System.Runtime.CompilerServices;

namespace TALLENEX.Applications.StruWalker.Controls
{
    public struct EntityEffect
    {
        public Color Color;
        public float Transparency;
    }
}
