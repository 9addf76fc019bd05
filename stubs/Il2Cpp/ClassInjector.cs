// Stand-in for Il2CppInterop.Runtime.Injection: the namespace the plug-in imports (it calls none of its members).
namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
    }
}
