/*
 * Exposes, through a static property, the assembly that defines AboutMe.
 */
using System.Reflection;

namespace Inventory.Core
{
    public static class AboutMe
    {
        public static Assembly Assembly => typeof(AboutMe).GetTypeInfo().Assembly;
    }
}
