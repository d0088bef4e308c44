/*
 * Base for named game objects: it holds an ID, a name that also serves as its text form, and a
 * string-to-string variable bag. The default constructor sets ID to -1 and the name to empty.
 */
using System;
using System.Collections.Generic;

namespace SuperShootEmUp.Components
{
  public class GameComponent
  {
    public int ID { get; set; }
    public string Name { get; set; }
    public Dictionary<String,String> Variables { get; set; }

    public GameComponent()
    {
      ID = -1;
      Name = String.Empty;
      Variables = new Dictionary<string, string>();
    }

    public GameComponent(int id, string name)
    {
      ID = id;
      Name = name;
      Variables = new Dictionary<string, string>();
    }

    public override String ToString()
    {
      return Name;
    }

  }
}
