// Stand-in for LoadingScreenFix: written from this mod's calls, not the library itself.
using System.Collections.Generic;
using UnityEngine;

namespace LoadingScreenFix
{
    public class SpriteAnimation
    {
        public Sprite[] frames;
        public float frameRate;
        public int[] framesPerSprite;
    }

    public static class SimpleSpriteAnimationGenerator
    {
        public static SpriteAnimation CreateSpriteAnimation(Sprite[] sprites, int[] framesPerSprite, float frameRate)
        {
            var frames = new List<Sprite>();
            for (int i = 0; i < sprites.Length; i++)
                for (int n = 0; n < framesPerSprite[i]; n++) frames.Add(sprites[i]);
            return new SpriteAnimation { frames = frames.ToArray(), frameRate = frameRate, framesPerSprite = framesPerSprite };
        }
    }

    public static class LoadingScreenFix
    {
        public static readonly List<SpriteAnimation> spriteAnimations = new List<SpriteAnimation>();
        public static void AddSpriteAnimation(SpriteAnimation animation) => spriteAnimations.Add(animation);
    }
}
