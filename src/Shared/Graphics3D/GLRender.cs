// Stand-in for the OpenGL renderer: it draws nothing; made, it registers itself as the renderer with Render.
namespace TALLENEX.Shared.Graphics3D
{
    /// <summary>
    /// The renderer; constructing it makes it the one Render holds.
    /// </summary>
    public class GLRender : TALLENEX.Applications.StruWalker.Controls.Render
    {
    }
}
