// Stand-in for the Dreamteck Splines package: only its namespace, which src imports but never uses; not the real package.
namespace Dreamteck.Splines
{
    public static class SplinesNamespacePlaceholder
    {
    }
}
