/*
 * Customizes the Teigha host services so password requests get an empty answer and the product
 * name is fixed text.
 */
using Teigha.Runtime;
using Teigha.TD;

namespace TALLENEX.Applications.StruWalker.Controls
{
    internal sealed class BIMReviewHostAppServices : ExHostAppServices
    {
        public override bool getPassword(string dwgName, bool isXref, ref string password)
        {
            password = string.Empty;
            // Returning true tells the caller a password was provided.
            return true;
        }

        public override string product()
        {
            return string.Format($"BIMReview evolution");
        }
    }
}
