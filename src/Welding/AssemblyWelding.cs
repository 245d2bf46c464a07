using System.Linq;

namespace TALLENEX.Applications.StruWalker.Controls.Welding
{
    /// <summary>
    /// How the parts of an assembly are welded together: its main part and the parts welded to it.
    /// </summary>
    public class AssemblyWelding
    {
        // The importers flag main parts under these keys (SDS2, Bocad, Graitec).
        private static readonly string[] sMainPartKeys = { "Main", "Main Part", "Is Main Part" };

        /// <summary>
        /// Nothing is worked out until a part is asked for.
        /// </summary>
        public AssemblyWelding(Assembly assembly)
        {
        }

        /// <summary>
        /// The part flagged as the main part, else the assembly's first part; null for an empty assembly.
        /// </summary>
        public Entity GetMainPart(Assembly assembly)
        {
            bool main = false;
            return assembly.Entities.FirstOrDefault(x => sMainPartKeys.Any(key => x.GetAttribute(key, out main) && main))
                ?? assembly.Entities.FirstOrDefault();
        }
    }
}
