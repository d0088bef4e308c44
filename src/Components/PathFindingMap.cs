/*
 * A fixed 17-by-15 grid of cell contents with A* route search, line-of-sight tests, neighbour
 * queries and a random pick of a free cell. A cell is walkable only if its Type is in
 * WalkableTypes, and FindPath, TestLOS and node creation all go through IsCellWalkable, so
 * WalkableTypes must be filled before searching. FindPath returns CellRef nodes whose Parent links
 * form the route; CellRef.GetPath reads that route back.
 */
using System;
using System.Collections.Generic;

namespace SuperShootEmUp.Components
{
  public class PathFindingMap
  {
    public const int CellWidth = 32;
    public const int CellHeight = 32;
    private int _width;
    private int _height;
    public CellContent[,] Grid { get; set; }
    public int Width
    {
      get
      {
        return this._width; 
      }
    }
    public int Height
    {
      get
      {
        return this._height;
      }
    }
    public List<GridElement> WalkableTypes { get; set; }

    public PathFindingMap()
    {
      this._width = 17;
      this._height = 15;
      // Grid is indexed [x, y], column first.
      Grid = new CellContent[this._width, this._height];
      WalkableTypes = new List<GridElement>();
    }

    /// <summary>
    /// Returns the occupied cells (Type not Empty) around x,y, including x,y itself.
    /// </summary>
    public List<CellContent> GetAdjacentCells(int x, int y, int radius)
    {
      int startX;
      int startY;
      int endX;
      int endY;
      List<CellContent> result = new List<CellContent>();  
      
      // Away from the edges, only the 3-by-3 block is examined. At an edge, the square of side
      // 2*radius+1 is scanned with bounds checks instead; e.g. at (0,5) with radius 1, columns
      // -1..1 and rows 4..6 are visited and column -1 is skipped.
      if (x >= 1 && x < (Width - 1) && y >= 1 && y < (Height - 1))
      {
        if (Grid[x - 1, y - 1].Type != GridElement.Empty)
        {
          result.Add(Grid[x - 1, y - 1]);
        }

        if (Grid[x, y - 1].Type != GridElement.Empty)
        {
          result.Add(Grid[x, y - 1]);
        }

        if (Grid[x + 1, y - 1].Type != GridElement.Empty)
        {
          result.Add(Grid[x + 1, y - 1]);
        }
    
        if (Grid[x - 1, y].Type != GridElement.Empty)
        {
          result.Add(Grid[x - 1, y]);
        }
    
        if (Grid[x, y].Type != GridElement.Empty)
        {
          result.Add(Grid[x,y]);
        }
    
        if (Grid[x + 1, y].Type != GridElement.Empty)
        {
          result.Add(Grid[x + 1, y]);
        }

        if (Grid[x - 1, y + 1].Type != GridElement.Empty)
        {
          result.Add(Grid[x - 1, y + 1]);
        }

        if (Grid[x, y + 1].Type != GridElement.Empty)
        {
          result.Add(Grid[x, y + 1]);
        }

        if (Grid[x + 1, y + 1].Type != GridElement.Empty)
        {
          result.Add(Grid[x + 1, y + 1]);
        }
      }
      else
      {
        startX = x - radius;
        startY = y - radius;
        endX = x + radius;
        endY = y + radius;
        for (int i = startY; i <= endY; i++)
        {
          for (int j = startX; j <= endX; j++)
          {
            // j is the column and i the row, matching Grid[x, y].
            if (j >= 0 && j < this._width && i >= 0 && i < this._height && Grid[j,i].Type != GridElement.Empty)
            {
               result.Add(Grid[j,i]);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Steps along a line from (x1,y1) toward (x2,y2), checking each visited cell for walkability,
    /// and returns false at the first blocked cell.
    /// </summary>
    public bool TestLOS(int x1, int y1, int x2, int y2)
    {
      double dx = Math.Abs(x2-x1);
      double dy = Math.Abs(y2-y1);
      int x = x1;
      int y = y1;
      int xChange = 0;
      int xChange2 = 0;
      int yChange = 0;
      int yChange2 = 0;
      int checks;
      
      // xChange and yChange move the minor axis only when the error overflows, while xChange2 and
      // yChange2 move the major axis on every step; the branch below zeroes the pair that does not
      // apply.
      if (x2 >= x1)
      {
        xChange = 1;
        xChange2 = 1;
      }
      else
      {
        xChange = -1;
        xChange2 = -1;
      }
      if (y2 >= y1)
      {
        yChange = 1;
        yChange2 = 1;
      }
      else
      {
        yChange = -1;
        yChange2 = -1;
      }
      
      double distance;
      double error = 0;
      double error1;

      // The longer axis drives the loop. Error starts at half its length and gains the shorter
      // length each step, and the minor axis moves once error reaches the longer length.
      if (dx >= dy)
      {
        xChange = 0;
        yChange2 = 0;
        distance = dx;
        error = dx / 2;
        error1 = dy;
        checks = (int)dx;
      }
      else
      {
        xChange2 = 0;
        yChange = 0;
        distance = dy;
        error=dy/2;
        error1 = dx;
        checks = (int)dy;
      }

      // Tests dx or dy cells: the start cell is checked but the end cell is not, and equal
      // endpoints return true at once. E.g. (0,0) to (4,2) tests (0,0), (1,1), (2,1) and (3,2).
      for (int i=0; i < checks; i++)
      {
        if (!IsCellWalkable(x,y))
        {
          return false;
        }
        error += error1;
        if (error >= distance)
        {
          error=error - distance;
          x = x + xChange;
          y = y + yChange;
        }
        x = x + xChange2;
        y = y + yChange2;
      }

      return true;
    }

    /// <summary>
    /// A* search from (x,y) to (targetX,targetY) over walkable cells with 8 neighbours. It returns
    /// the target node, whose Parent chain leads back to the start, or null once the open list is
    /// empty. Nodes are matched by Index, which is y*Width+x, so each cell has at most one node in
    /// each list.
    /// </summary>
    public CellRef FindPath(int x, int y,int targetX, int targetY)
    {
      List<CellRef> openList = new List<CellRef>();
      List<CellRef> closedList = new List<CellRef>();
      CellRef neighbor;
      CellRef best = new CellRef(null, (y * Width) + x, x, y, 0, 0);
      int bestValue;
      int bestIndex;
      CellRef result=null;
      
      openList.Add(best);

      while (best != null)
      {
        // Scans the open list for the lowest FCost; because of <=, the later entry in the list
        // wins a tie.
        bestValue = 999999;
        best = null;

        foreach (CellRef cellRef in openList)
        {
          if (cellRef.FCost <= bestValue)
          {
            bestValue = cellRef.FCost;
            best = cellRef;
          }
        }

        if (best == null)
        {
          break;
        }

        // Removal looks the node up by Index, which finds this same node because each cell appears
        // only once in the open list.
        bestIndex = IndexOfCell(openList, best.Index);

        if (bestIndex >= 0)
        {
          openList.RemoveAt(bestIndex);
        }

        closedList.Add(best);

        // The goal is tested when a node is taken off the open list, not when it is added, so the
        // returned node is one that was picked as cheapest.
        if (best.X == targetX && best.Y == targetY)
        {
          result = best;
          break;
        }

        // Diagonal steps cost 14 and need both side cells walkable, so a path never cuts a blocked
        // corner; e.g. moving up-left from (5,5) needs (5,4) and (4,5) open.
        neighbor = Get(best, best.X-1, best.Y-1, 14,targetX,targetY,best.X, best.Y-1, best.X-1, best.Y);

        if (neighbor != null)
        {
          if (!ConstainsCell(closedList, neighbor.Index))
          {
            if (!ConstainsCell(openList, neighbor.Index))
            {
              openList.Add(neighbor);
            }
            else
            {
              // A cell already on the open list keeps whichever route reached it with the lower
              // cost so far. The list is rescanned on every loop, so no reordering is needed.
              DetermineBest(GetCellAtIndex(openList, neighbor.Index), neighbor);
            }
          }
        }

        // Straight steps cost 10 and pass -1 so that Get skips the corner check.
        neighbor = Get(best, best.X, best.Y-1, 10,targetX,targetY, -1, -1, -1, -1);

        if (neighbor != null)
        {
          if (!ConstainsCell(closedList, neighbor.Index))
          {
            if (!ConstainsCell(openList, neighbor.Index))
            {
              openList.Add(neighbor);
            }
            else
            {
              DetermineBest(GetCellAtIndex(openList, neighbor.Index), neighbor);
            }
          }
        }

        neighbor = Get(best, best.X + 1, best.Y-1, 14,targetX,targetY, best.X, best.Y-1, best.X+1, best.Y);

        if (neighbor != null)
        {
          if (!ConstainsCell(closedList, neighbor.Index))
          {
            if (!ConstainsCell(openList, neighbor.Index))
            {
              openList.Add(neighbor);
            }
            else
            {
              DetermineBest(GetCellAtIndex(openList, neighbor.Index), neighbor);

            }
          }
        }

        neighbor = Get(best, best.X-1, best.Y, 10,targetX,targetY, -1,-1,-1,-1);

        if (neighbor != null)
        {
          if (!ConstainsCell(closedList, neighbor.Index))
          {
            if (!ConstainsCell(openList, neighbor.Index))
            {
              openList.Add(neighbor);
            }
            else
            {
              DetermineBest(GetCellAtIndex(openList, neighbor.Index), neighbor);
            }
          }
        }

        neighbor = Get(best, best.X+1, best.Y, 10,targetX,targetY,-1,-1,-1,-1);

        if (neighbor != null)
        {
          if (!ConstainsCell(closedList, neighbor.Index))
          {
            if (!ConstainsCell(openList, neighbor.Index))
            {
              openList.Add(neighbor);
            }
            else
            {
              DetermineBest(GetCellAtIndex(openList, neighbor.Index), neighbor);
            }
          }
        }

        neighbor = Get(best, best.X - 1, best.Y + 1, 14,targetX,targetY, best.X-1, best.Y, best.X, best.Y +1);

        if (neighbor != null)
        {
          if (!ConstainsCell(closedList, neighbor.Index))
          {
            if (!ConstainsCell(openList, neighbor.Index))
            {
              openList.Add(neighbor);
            }
            else
            {
              DetermineBest(GetCellAtIndex(openList, neighbor.Index), neighbor);
            }
          }
        }

        neighbor = Get(best, best.X , best.Y + 1, 10,targetX,targetY,-1,-1,-1,-1);

        if (neighbor != null)
        {
          if (!ConstainsCell(closedList, neighbor.Index))
          {
            if (!ConstainsCell(openList, neighbor.Index))
            {
              openList.Add(neighbor);
            }
            else
            {
              DetermineBest(GetCellAtIndex(openList, neighbor.Index), neighbor);
            }
          }
        }

        neighbor = Get(best, best.X + 1, best.Y + 1, 14,targetX,targetY, best.X + 1, best.Y, best.X, best.Y + 1);
 
        if (neighbor != null)
        {
          if (!ConstainsCell(closedList, neighbor.Index))
          {
            if (!ConstainsCell(openList, neighbor.Index))
            {
              openList.Add(neighbor);
            }
            else
            {
              DetermineBest(GetCellAtIndex(openList, neighbor.Index), neighbor);
            }
          }
        }
      }

      return result;
    }



    private CellRef GetCellAtIndex(List<CellRef> cells, int index)
    {
      int pos = IndexOfCell(cells, index);

      if (pos >= 0)
      {
        return cells[pos];
      }
      else
      {
        return null;
      }
    }

    private bool ConstainsCell(List<CellRef> cells, int index)
    {
      return IndexOfCell(cells, index) >= 0;
    }

    /// <summary>
    /// Linear search by Index that returns the first matching position or -1; ConstainsCell and
    /// GetCellAtIndex both build on it.
    /// </summary>
    private int IndexOfCell(List<CellRef> cells, int index)
    {
      int result=-1;
      for (int i = 0; i < cells.Count; i++)
      {
        if (cells[i].Index == index)
        {
          result = i;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Makes up to six tries (tries counts down from 5 to 0) to pick a random empty cell around
    /// (offset, offset), with offset and spread set by target. Both results stay -1 if every try
    /// fails.
    /// </summary>
    public void GetCellNearTarget(int x,int y, int homeX,int homeY,TargetMovePosition target, out int resultX, out int resultY)
    {
      int offset = 0;
      int variation = 2;
      Random random = Common.Random;
      int tries=5;

      resultX = -1;
      resultY = -1;
      
      while (tries >= 0)
      {  
        int posX;
        int posY;
        int varX;
        int varY;

        // Offset and variation depend only on target, so they are the same on every try; any other
        // target value keeps offset 0 and variation 2.
        switch (target)
        {
          case TargetMovePosition.Close:
            offset = 2;
            variation = 5;
            break;
          case TargetMovePosition.Medium:
            offset = 4;
            variation = 6;
            break;
          case TargetMovePosition.Far:
            offset = 6;
            variation = 7;
            break;
        }
        
        // random.Next(2v) returns 0..2v-1, so each coordinate falls between offset-v+1 and
        // offset+v; e.g. Close gives -2 up to 7.
        posX = offset +(variation - random.Next(variation << 1));
        posY = offset + (variation - random.Next(variation << 1));
        varX = posX - homeX; 
        varY = posY - homeY;

        if (varX < 0)
        {
          varX = -varX;
        }

        if (varY < 0)
        {
          varY = -varY;
        }

        // The cell must lie at least 4 cells from home on one axis, and must be empty (Type Empty).
        if (varX >= 4 || varY >= 4)
        {
          // Positions outside the grid come back from Get as Object cells, so they are never
          // picked.
          if (Get(posX, posY).Type == GridElement.Empty)
          {
            resultX = posX;
            resultY = posY;
            return;
          }
        }
        tries--;
      } 
    }

    /// <summary>
    /// A cell outside the grid is reported as a new Object cell with no element instead of an index
    /// error, so callers can probe past the edges.
    /// </summary>
    public CellContent Get(int x, int y)
    {
      if (x < 0 || x >= this._width || y < 0 || y >= this._height)
      {
        return new CellContent(GridElement.Object, null);
      }
      else
      {
        return Grid[x, y];
      }
    }

    public bool IsCellWalkable(int x, int y)
    {
      if (x < 0 || x >= this._width || y < 0 || y >= this._height)
      {
        return false;
      }
      else
      {     
        return WalkableTypes.Contains(Grid[x, y].Type);
      }
    }

    /// <summary>
    /// When the new route reaches the cell more cheaply, the existing node adopts its parent and
    /// cost so far; HCost is kept because the cell is the same.
    /// </summary>
    private void DetermineBest(CellRef existingCell,CellRef newCell)
    {
      if (newCell.GCost < existingCell.GCost)
      {
        existingCell.Parent = newCell.Parent;
        existingCell.GCost = newCell.GCost; 
      }
    }

    /// <summary>
    /// Builds a node for (x,y), or returns null if that cell is not walkable or, for a diagonal
    /// (dep1x &gt;= 0), either side cell is not walkable. GCost adds the step cost to the parent's
    /// cost. HCost is the Manhattan distance times 10; e.g. 3 across and 2 down from the target
    /// gives 50.
    /// </summary>
    private CellRef Get(CellRef parent,int x,int y,int gCost,int targetX,int targetY,int dep1x,int dep1y, int dep2x,int dep2y)
    {
      bool isWalkable = IsCellWalkable(x, y);

      if (isWalkable)
      {
        if (dep1x >= 0)
        {
          if (!IsCellWalkable(dep1x,dep1y) || !IsCellWalkable(dep2x,dep2y))
          {
            return null;
          }
        }
        int hdiff = targetX-x;
        int vdiff = targetY-y;
        if (hdiff < 0)
        {
          hdiff = -hdiff;
        }
        if (vdiff < 0)
        {
          vdiff = -vdiff;
        }

        int h = ((hdiff + vdiff) * 10);
        
        return new CellRef(parent,(y * Width) + x, x, y, gCost + (parent != null ? parent.GCost : 0), h);
      }
      else
      {
        return null;
      }
    }
  }
}
