namespace ShadowTheHedgehog.Modules
{
    public static class ItemDisplays
    {
        // Shadow has no item display rules (ShadowTheHedgehogCharacter.itemDisplays is null), so there are no display prefabs to gather.
        public static void PopulateDisplays()
        {
        }
    }
}
