using System;
using MapEditorOfIntricacy.Data;

namespace MapEditorOfIntricacy.Data.Example
{
    /// <summary>
    /// Prints each screen of a map, its settings, and under it each of its sprites.
    /// Usage: MapEditorOfIntricacy.Data.Example.exe dink.dat map.dat
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var dinkDat = new DinkDat(args[0]);
            var mapDat = new MapDat(args[1], dinkDat);
            foreach (ScreenInfo screen in mapDat.Screens)
            {
                Console.WriteLine("{0}: Music {1}, Indoor {2}, Script {3}", screen, screen.Music, screen.Indoor, screen.Script);
                foreach (SpriteInfo sprite in screen.Sprites)
                {
                    Console.WriteLine("    {0}, Script {1}", sprite, sprite.Script);
                }
            }
        }
    }
}
