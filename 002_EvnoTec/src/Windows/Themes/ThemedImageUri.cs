/*
 * ImageSources exposes an instance as Uris; the class itself declares no members.
 */
namespace EvnoTec.Windows.Themes
{
    public class ThemedImageUri
    {
    }
}
