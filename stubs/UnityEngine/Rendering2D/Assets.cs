// Stand-in for UnityEngine's Sprite and Material assets: plain named objects, not the engine.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite()
        {
        }

        public Sprite(string name) => this.name = name;
    }

    public class Material : Object
    {
        public Material()
        {
        }

        public Material(string name) => this.name = name;
    }
}
