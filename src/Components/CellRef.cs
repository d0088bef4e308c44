/*
 * A search node for grid path finding: it holds a cell's coordinates, its flat index, the cost so
 * far, the estimated cost to the target, and a link to the node it was reached from. Following
 * those links back rebuilds the route.
 */
using System;
using System.Collections.Generic;

namespace SuperShootEmUp.Components
{
  public class CellRef
  {
    public int Index { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public CellRef Parent { get; set; }
    public int GCost { get; set; }
    public int HCost { get; set; }

    /// <summary>
    /// Score used to pick the next node to expand; e.g. GCost 24 and HCost 30 give 54.
    /// </summary>
    public int FCost
    {
      get
      {
        return GCost + HCost;
      }
    }

    public Destructable Element { get; set; }

    public CellRef()
    {
      Index = 0;
      X = 0;
      Y = 0;
      Parent = null;
      GCost = 0;
      HCost = 0;
    }

    public CellRef(int x, int y)
    {
      X = x;
      Y = y;
    }

    public CellRef(CellRef parent,int index, int x, int y, int gCost, int hCost)
    {
      Parent = parent;
      Index = index;
      X = x;
      Y = y;
      GCost = gCost;
      HCost = hCost;
    }

    public CellRef(CellRef source)
    {
      Parent = source.Parent;
      Index = source.Index;
      X = source.X;
      Y = source.Y;
      GCost = source.GCost;
      HCost = source.HCost;
    }

    /// <summary>
    /// Walks the Parent links from this node back to the root and inserts each node at the front,
    /// so the list runs from the start cell to this cell.
    /// </summary>
    public List<CellRef> GetPath()
    {
      List<CellRef> path=new List<CellRef>();
      CellRef current = this;
      while (current != null)
      {
        path.Insert(0,current);
        current = current.Parent;
      }
      return path;
    }

    public override string ToString()
    {    
      return X.ToString()+","+Y.ToString();
    }
 
  }
}
