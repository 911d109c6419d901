/*
 * An empty view-model class with no members, state or behavior.
 */
namespace VelmeRaPlayer.ViewModel
{
    class AboutViewModel
    {
    }
}
