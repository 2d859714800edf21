namespace MelleTro
{
    /// <summary>Nastavení hry z config/game.cfg. Nový objekt nese výchozí hodnoty hry.</summary>
    internal sealed class GameSettings
    {
        public int Width { get; set; } = 1024;
        public int Height { get; set; } = 768;
        public bool Windowed { get; set; } = true;

        /// <summary>Hlasitost hudby 0–100.</summary>
        public int MusicPercent { get; set; } = 100;

        /// <summary>Hlasitost efektů 0–5.</summary>
        public int EffectsLevel { get; set; } = 5;
        public bool Video { get; set; } = true;
        public bool LoginMusic { get; set; } = true;

        /// <summary>Stupeň stínů; panel nabízí 2 až 5.</summary>
        public int ShadowLevel { get; set; } = 3;

        /// <summary>60 nebo 120.</summary>
        public int GameFps { get; set; } = 60;
    }
}
