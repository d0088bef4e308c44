/*
 * A game participant built from values or from an XML element whose 'i' attribute is parsed as the
 * ID and whose 'n' attribute gives the name. Both flags start false.
 */
using System.Xml;

namespace SuperShootEmUp.Components
{
  public class GameUser : GameComponent
  {
    public bool IsLocal { get; set; }
    public bool IsCpu { get; set; }

    public GameUser(int id, string name) : base(id,name)
    {
      IsLocal = false;
      IsCpu = false;
    }

    public GameUser(XmlReader reader)
    {
      ID = int.Parse(reader.GetAttribute("i"));
      Name = reader.GetAttribute("n");
      IsLocal = false;
      IsCpu = false;
    }
  }
}
