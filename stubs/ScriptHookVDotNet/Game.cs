// Stand-in for ScriptHookVDotNet's v2 API (GTA.Game, Player, Ped, Vehicle, GTA.Math.Vector3)
// and the game behind it: no physics, the host sets the car's values.
namespace GTA
{
    public static class Game
    {
        public static Player Player { get; } = new Player();
    }

    public sealed class Player
    {
        public Ped Character { get; } = new Ped();
    }

    public sealed class Ped
    {
        public Vehicle CurrentVehicle { get; set; }

        public bool IsInVehicle()
        {
            return CurrentVehicle != null;
        }
    }

    public sealed class Vehicle
    {
        // m/s
        public float Speed { get; set; }
        public Math.Vector3 Position { get; set; }
        // 0 to 1
        public float CurrentRPM { get; set; }
        public string DisplayName { get; set; }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
