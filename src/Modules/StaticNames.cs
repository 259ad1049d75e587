namespace ShadowTheHedgehog
{
    // Named only by `using static` in SuperFormSupport.cs; they carry no members.
    public static class Main { }
    public static class Shadow { }
    public static class DoNotTouch { }
}
