/*
 * Names the two fade directions: fading to hide or fading to show.
 */
namespace WpfApplication
{
    public enum FadeDirection { FadeToHide, FadeToShow };
}
