// Stand-in for AutoWrapper.Core, which no registry here serves: only the attribute that
// CommonsController uses. Without the AutoWrapper middleware it marks nothing and changes nothing.
namespace AutoWrapper.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AutoWrapIgnoreAttribute : Attribute
    {
    }
}
