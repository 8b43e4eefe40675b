/*
 * Two empty classes with no members; only their types tell them apart.
 */
namespace RensaNor.App.Utils
{
    public class IdentificationOpenedMessage
    {
    }

    public class IdentificationRepliedMessage
    {
    }
}
