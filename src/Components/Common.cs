/*
 * Game-wide static state and helpers: sound and music switches, one shared random generator, and a
 * site address worked out from the host page. It also provides maths for angles, grid distance and
 * segment-versus-rectangle tests, and wrappers that play or stop media according to the switches.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace SuperShootEmUp.Components
{
  public static class Common
  {
    public static Random Random { get; set; }
    public static int TicksToNextPost { get; set; }
    public static String WebsiteURL { get; set; }

    public static String MusicWebsiteURL
    {
      get
      {
        // When the site address does not contain localhost, a fixed music address is returned
        // instead of the site's own.
        if (Common.WebsiteURL.ToLower().Contains("localhost"))
        {
          return Common.WebsiteURL;
        } 
        return "http://www.game-music.example/";
      }
    }

    public static String Username { get; set; }
    public static int Ticks { get; set; }
    public static int UpdateNibble { get; set; }
    public static bool IsSfxEnabled { get; set; }
    public static bool IsMusicEnabled { get; set; }
    public static bool IsFirstPlay { get; set; }
    public static String InstanceID { get; set; }

    /// <summary>
    /// Sets the defaults and derives WebsiteURL from the host source. The URI is split on '/' and
    /// the segments are joined back together up to, but not including, the first segment equal to
    /// 'clientbin', ignoring case.
    /// </summary>
    static Common()
    {
      Random = new Random(DateTime.Now.Millisecond);
      TicksToNextPost = 5;      
      String[] steps;
      String url = String.Empty;
      IsFirstPlay = true;
      Username = String.Empty;
      Ticks = 0;
      UpdateNibble = 0;
      IsSfxEnabled = true;
      IsMusicEnabled = true;

      steps = Application.Current.Host.Source.AbsoluteUri.Split('/');

      foreach (String step in steps)
      {
        if (step.ToLower() == "clientbin")
        {
          break;
        }

        url += step+"/";
      }

      // TrimEnd drops every trailing slash and one is then added back, so the result ends in
      // exactly one '/'; e.g. a source ending in '/ClientBin/game.xap' yields everything before
      // '/ClientBin' plus '/'.
      Common.WebsiteURL = url.TrimEnd('/') + "/";
    }

    /// <summary>
    /// Gives the signed shortest turn from firstAngle to secondAngle, folded into -180..180; e.g.
    /// 350 to 10 is -340, and adding 360 gives 20.
    /// </summary>
    public static double CalculateDifferenceBetweenAngles(double firstAngle, double secondAngle)
    {
      double difference = secondAngle - firstAngle;
      while (difference < -180) difference += 360;
      while (difference > 180) difference -= 360;
      return difference;
    }

    public static void Debug(Object o)
    {
    }

    /// <summary>
    /// Weighs the larger axis difference by 10 and the smaller by 14; e.g. (0,0) to (5,2) gives 50
    /// + 28 = 78.
    /// </summary>
    public static int GetDistanceValue(int x1,int y1,int x2,int y2)
    {
      int hdiff = x2 - x1;
      int vdiff = y2 - y1;

      if (hdiff < 0)
      {
        hdiff = -hdiff;
      }
      if (vdiff < 0)
      {
        vdiff = -vdiff;
      }

      if (hdiff >= vdiff)
      {
        return (hdiff * 10) + (vdiff * 14);
      }
      else
      {
        return (vdiff * 10) + (hdiff * 14);
      }
    }

    /// <summary>
    /// The rectangle is the visual's box from (x, y) to (x + Width, y + Height).
    /// </summary>
    public static bool SegmentIntersectRectangle(Point a, Point b, GameVisual visual)
    {
      return SegmentIntersectRectangle(visual.x, visual.y, visual.x + visual.Width, visual.y + visual.Height, a.X, a.Y, b.X, b.Y);
    }

    /// <summary>
    /// Clips the segment's x-range to the rectangle and finds the line's y values at the clipped x
    /// ends. It then checks whether that y-range overlaps the rectangle's. A near-vertical segment
    /// (|dx| under 1e-7) keeps its endpoint y values instead.
    /// </summary>
    public static bool SegmentIntersectRectangle(double a_rectangleMinX
      , double a_rectangleMinY
      , double a_rectangleMaxX
      , double a_rectangleMaxY
      , double a_p1x
      , double a_p1y
      , double a_p2x
      , double a_p2y)
    {
      // Find min and max X for the segment
      double minX = a_p1x;
      double maxX = a_p2x;

      if (a_p1x > a_p2x)
      {
        minX = a_p2x;
        maxX = a_p1x;
      }

      // Find the intersection of the segment's and rectangle's x-projections
      if (maxX > a_rectangleMaxX)
      {
        maxX = a_rectangleMaxX;
      }

      if (minX < a_rectangleMinX)
      {
        minX = a_rectangleMinX;
      }

      if (minX > maxX) // If their projections do not intersect return false
      {
        return false;
      }

      // Find corresponding min and max Y for min and max X we found before
      double minY = a_p1y;
      double maxY = a_p2y;

      double dx = a_p2x - a_p1x;

      if (Math.Abs(dx) > 0.0000001)
      {
        double a = (a_p2y - a_p1y) / dx;
        double b = a_p1y - a * a_p1x;
        minY = a * minX + b;
        maxY = a * maxX + b;
      }

      if (minY > maxY)
      {
        double tmp = maxY;
        maxY = minY;
        minY = tmp;
      }

      // Find the intersection of the segment's and rectangle's y-projections
      if (maxY > a_rectangleMaxY)
      {
        maxY = a_rectangleMaxY;
      }

      if (minY < a_rectangleMinY)
      {
        minY = a_rectangleMinY;
      }

      if (minY > maxY) // If Y-projections do not intersect return false
      {
        return false;
      }

      return true;
    }


    public static void Post()
    {
      TicksToNextPost=0;
    }

    /// <summary>
    /// Adds or subtracts 360 only once, so only inputs from -360 up to, but not including, 720 land
    /// in 0..360; e.g. -90 becomes 270 and 400 becomes 40.
    /// </summary>
    public static double NormalizeAngle(double angle)
    {
      double result=angle;
      if (result < 0)
      {
        result = 360 + result;
      }
      else if (result >= 360)
      {
        result -= 360;
      }
      return result;
    }

    /// <summary>
    /// Takes atan(dy/dx), shifts it by a quarter turn, and adds half a turn when dx is negative. A
    /// zero delta is nudged to a tiny value so the division never divides by zero. E.g. p2 straight
    /// right of p1 gives about π/2 before MatrixUtility.RadToDeg.
    /// </summary>
    public static double CalculateAngle(Point p1,Point p2)
    {
      double [] values = new double[2];    
      double thetaRadians = 0;
    
      values[0] =p2.Y-p1.Y;
      values[1] =p2.X-p1.X;

      if (values[0]==0)
      {
        values[0]=.00000001;
      }
      if (values[1]==0)
      {
        values[1]=.00000001;
      }

      thetaRadians = Math.Atan(values[0]/ values[1])+Math.PI / 2;
    
      if (values[1]< 0)
      {
        thetaRadians +=  Math.PI; 
      }
     
      return MatrixUtility.RadToDeg(thetaRadians);
          
    }

    public static void PlaySound(MediaElement sound)
    {
      if (Common.IsSfxEnabled)
        {
          sound.Position = new TimeSpan(0);
          sound.Play();
        }
    }

    /// <summary>
    /// With music switched off, any playback is stopped rather than left running.
    /// </summary>
    public static void PlayMusic(MediaElement music)
    {
      if (Common.IsMusicEnabled)
        {  
          music.Position = new TimeSpan(0);      
          music.Play();
        }
        else
        {
          Common.StopMusic(music);
        }
    }

    public static void StopMusic(MediaElement music)
    {
      music.Stop();
    }
  }
}
