/*
 * Runs one level of a top-down tank game on a canvas. It reads a grid of characters from an XML
 * file, places walls, crates, barrels and tanks in 32-pixel cells, and records each cell in a
 * path-finding map. Tanks and bullets report moves, shots, deaths and target searches through
 * events that this class handles, and it answers collision, line-of-sight and path questions from
 * the shared map, the objects canvas and the players list. Update must be called once per game
 * tick: it ages tank tracks, counts down to game over and updates every overlay and object visual.
 * Cleanup empties the level and detaches the local player so that player can be passed into the
 * next level's Load.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;

namespace SuperShootEmUp.Components
{
  /// <summary>
  /// Hosts the level user control as a child; all gameplay visuals live on canvases found inside
  /// that control.
  /// </summary>
  public class Level : Canvas
  {
    #region Public accessor methods
    /// <summary>
    /// Fixed in the constructor; it also selects the CPU difficulty and the start rotation of
    /// player index 2.
    /// </summary>
    public int LevelNo
    {
      get { return _levelNo; }
    }

    /// <summary>
    /// The human player configured during Load, either built fresh or carried over from a previous
    /// level; it is null after Cleanup.
    /// </summary>
    public HumanPlayer LocalPlayer
    { 
      get { return _localPlayer; }
    }
    #endregion

    #region Public properties
    /// <summary>
    /// Colour given to every track stroke; Update lowers each stroke's own alpha as it fades, and
    /// this value is not changed.
    /// </summary>
    public Color TrackColor { get; set; }
    /// <summary>
    /// Read from the Level element's attributes during Load; when both flags are set, ApplyShadow
    /// uses reflections and ignores UseShadows.
    /// </summary>
    public bool UseReflections { get; set; }
    public bool UseShadows { get; set; }
    /// <summary>
    /// When false, player_MoveEnd adds no strokes, so the fade loop in Update has nothing to age.
    /// </summary>
    public bool ShowTracks { get; set; }
    /// <summary>
    /// Set just before GameOver is raised: true only when the first remaining player is a
    /// HumanPlayer.
    /// </summary>
    public bool PlayerWon { get; set; }
    /// <summary>
    /// While true, Update returns at once, which freezes tracks, the game-over countdown and all
    /// visuals.
    /// </summary>
    public bool Paused { get; set; }

    /// <summary>
    /// Indexed by the firing player's Index minus 1, so each list needs an entry for every player
    /// index in the level, up to 6 with the characters Load accepts.
    /// </summary>
    public List<MediaElement> SoundsBullet { get; set; }
    public List<MediaElement> SoundsRocket { get; set; }
    public List<MediaElement> SoundsBarrel { get; set; }
    public MediaElement SoundPlayerExp { get; set; }
    /// <summary>
    /// Played only for rocket hits, again indexed by the owner's index minus 1.
    /// </summary>
    public List<MediaElement> SoundsHit { get; set; }
    public MediaElement SoundMissilePickup { get; set; }
    public MediaElement SoundShieldPickup { get; set; }
    public MediaElement SoundSpeedPickup { get; set; }
    public MediaElement SoundWheelPickup { get; set; }
    public MediaElement SoundEnergyPickup { get; set; }
    #endregion

    #region Events

    /// <summary>
    /// Raised from Update with the first remaining player as sender, or null when none remain; it
    /// is invoked without a null check, so a handler must be attached before the countdown ends.
    /// </summary>
    public event EventHandler GameOver;
    /// <summary>
    /// Raised when a score or pickup changes, when a human fires, and from Ready; it is invoked
    /// directly, so a handler must be attached before any of these can happen.
    /// </summary>
    public event EventHandler BonusCollected;

    #endregion

    #region Private member variables

    /// <summary>
    /// Cell grid indexed [x, y] in 32-pixel units. Load fills it, destruction and pickups reset
    /// cells to Empty, and dropped bonuses mark cells as Bonus.
    /// </summary>
    private PathFindingMap _pathFindingMap = new PathFindingMap();
    /// <summary>
    /// Players still alive, in the order Load met them; player_CharacterDied removes entries, and
    /// the game-over logic reads what is left.
    /// </summary>
    private List<Player> _players = new List<Player>();
    /// <summary>
    /// Human players configured for this level; player_CharacterSelected works through the first
    /// entry.
    /// </summary>
    private List<HumanPlayer> _selected = new List<HumanPlayer>();
    /// <summary>
    /// Cells marked '*' in the level data; they are collected here, and their grid cells are
    /// treated as Empty.
    /// </summary>
    private List<CellRef> _campsites = new List<CellRef>();
    /// <summary>
    /// The four invisible strips from AddBorders, which are always included in a human player's
    /// collision candidates.
    /// </summary>
    private List<Collidable> _borders = new List<Collidable>();
    private UserControl _levelUC;
    private Canvas _objects;
    private Canvas _testing;
    private Canvas _overlay;
    private Canvas _background;
    private InkPresenter _tracks;
    private StackPanel _pathFinding;
    /// <summary>
    /// Pairs each track stroke with the tick it was stamped, so Update can fade it and remove it by
    /// age.
    /// </summary>
    private List<TankTrack> _tankTrackTicks = new List<TankTrack>();
    /// <summary>
    /// Powerups currently on the field; CPU players scan only this list when checking for pickups.
    /// </summary>
    private List<Powerup> _powerups = new List<Powerup>();
    private HumanPlayer _localPlayer;

    /// <summary>
    /// Grows by one per bullet, giving each bullet in this level its own Index.
    /// </summary>
    private int _nextBulletIndex;
    /// <summary>
    /// Becomes true when the countdown ends. After that, human input is ignored, human players stop
    /// updating, and deaths no longer change the players list.
    /// </summary>
    private bool _gameOver;
    /// <summary>
    /// Updates left before GameOver is raised; 0 means no countdown is running.
    /// </summary>
    private int _gameOverTimer;
    private int _levelNo;

    #endregion


    #region Construction

    /// <summary>
    /// Builds the level file path from the number, so level 3 reads levels/3.xml. The named
    /// canvases are fetched before Load because Load and AddBorders add visuals to them.
    /// </summary>
    public Level(UserControl levelUC, int levelNo, HumanPlayer currentPlayer, Color trackColor)
    {
      string url = "levels/" + levelNo.ToString() + ".xml";
      TrackColor = trackColor;

      // Initialise sound lists
      SoundsBullet = new List<MediaElement>();
      SoundsRocket = new List<MediaElement>();
      SoundsBarrel = new List<MediaElement>();
      SoundsHit = new List<MediaElement>();

      // Set level number
      _levelNo = levelNo;

      // Set if player won
      PlayerWon = false;
      Paused = false;

      UseLayoutRounding = true;

      _levelUC = levelUC;

      // Each name must be a public property of the control's runtime type; GetProperty throws if
      // the name is missing, and the cast throws if the property holds another type.
      _background = (Canvas)GetProperty(levelUC, "BackgroundRoot");
      _tracks = (InkPresenter)GetProperty(levelUC, "Tracks");
      _objects = (Canvas)GetProperty(levelUC, "Objects");
      _testing = (Canvas)GetProperty(levelUC, "Testing");
      _overlay = (Canvas)GetProperty(levelUC, "Overlay");
      _pathFinding = (StackPanel)GetProperty(levelUC, "PathFinding");

      Children.Add(_levelUC);

      Load(url, currentPlayer);
    }

    /// <summary>
    /// Raises BonusCollected once, with the last player Load added as sender; call it only after
    /// Load and after a handler is attached.
    /// </summary>
    public void Ready()
    {
      BonusCollected(_players[_players.Count - 1], EventArgs.Empty);
    }

    #endregion


    #region Load and create level and players

    /// <summary>
    /// Each Row element's Data string is one grid row and each character is one 32-pixel cell; a
    /// Level element supplies the shadow, reflection and track flags. Elements created before the
    /// Level element is read get their shadow settings from the flags as they stood at that moment.
    /// </summary>
    public void Load(string url, HumanPlayer currentPlayer)
    {
      XmlReaderSettings settings = new XmlReaderSettings();
      settings.XmlResolver = new XmlXapResolver();
      using XmlReader reader = XmlReader.Create(url);
      Destructable destructable;
      Powerup powerup;
      Point pt = new Point();
      int y = 0;
      int x = 0;
      Collidable element;
      string asset;
      GridElement assetType = GridElement.Empty;
      double assetDepth = 0.0;
      string shadowImage = "";

      // Add the level borders
      AddBorders();

      // Read the XML document
      reader.MoveToContent();
      // MoveToContent leaves the reader on the root element, and the do-while examines that node
      // before the first Read, so a root Level or Row element is also handled.
      do
      {
        // Read the <Level> element that contains the level settings
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Level")
        {
          // Get settings
          if (reader.GetAttribute("UseShadows") != null)      
            UseShadows = bool.Parse(reader.GetAttribute("UseShadows"));
          if (reader.GetAttribute("UseReflections") != null)
            UseReflections = bool.Parse(reader.GetAttribute("UseReflections"));
          if (reader.GetAttribute("ShowTracks") != null)
            ShowTracks = bool.Parse(reader.GetAttribute("ShowTracks"));
        }

        // Read each <Row> element, containing the data for that row
        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Row")
        {
          // pt holds the cell's pixel position and x its column; both restart for each row, while
          // y and pt.Y advance once per Row. For example, the fourth character of the second row
          // becomes cell (3, 1) at pixel (96, 32). A Row without a Data attribute makes the
          // foreach throw.
          string data = reader.GetAttribute("Data");
          pt.X = 0;
          x = 0;
          foreach (char chr in data)
          {
            asset = string.Empty;
            element = null;
            // Depth resets to 2 for each cell and the wall cases raise it to 5, but only walls
            // build an element from this value.
            assetDepth = 2;

            switch (chr)
            {
              case '.':         // Empty, no tank
                assetType = GridElement.Empty;
                break;

              // A camp site is remembered, and its cell stays Empty and walkable.
              case '*':         // Camp site
                _campsites.Add(new CellRef(x, y));
                assetType = GridElement.Empty;
                break;

              // Either resets a carried-over human player or builds a new one; both paths go
              // through ConfigureHumanPlayer, which subscribes its events and makes it the local
              // player.
              case '1':         // Player
                assetType = GridElement.Empty;
                if (currentPlayer == null)
                  AddHumanPlayer(1, x, y);
                else
                {
                  currentPlayer.ResetForNewLevel();
                  ConfigureHumanPlayer(1, currentPlayer, x, y);
                }
                break;
              
              // Digits 2 to 6 each place a CPU tank whose index equals the digit; the index also
              // selects the tank's rotation, difficulty and sound slot.
              case '2':         // Player 2
                assetType = GridElement.Empty;
                AddCpuPlayer(2, x, y);
                break;
              
              case '3':         // Player 3
                assetType = GridElement.Empty;
                AddCpuPlayer(3, x, y);
                break;
              
              case '4':         // Player 4
                assetType = GridElement.Empty;
                AddCpuPlayer(4, x, y);
                break;
              
              case '5':         // Player 5
                assetType = GridElement.Empty;
                AddCpuPlayer(5, x, y);
                break;
              
              case '6':         // Player 6
                assetType = GridElement.Empty;
                AddCpuPlayer(6, x, y);
                break;
              
              // Wall characters only choose an image, a shadow and a depth. The shared block after
              // the switch builds the Collidable, so every wall becomes an Object cell that blocks
              // paths.
              case 'T':         // Top border
                asset = "images/wallT";
                shadowImage = "";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case 'B':         // Bottom border
                asset = "images/wallB";
                shadowImage = "images/wallB_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
              
              case 'L':         // Left border
                asset = "images/wallL";
                shadowImage = "images/wallL_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case 'R':         // Right border
                asset = "images/wallR";
                shadowImage = "images/wallR_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case 'H':         // Horizontal
                asset = "images/wallH";
                shadowImage = "images/wallH_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case 'V':         // Vertical
                asset = "images/wallV";
                shadowImage = "";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case 'C':         // Corner
                asset = "images/wallC";
                shadowImage = "images/wallH_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case '[':         // TL
                asset = "images/wallTL";
                shadowImage = "images/wallH_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case ']':         // TR
                asset = "images/wallTR";
                shadowImage = "images/wallH_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case '{':         // BL
                asset = "images/wallBL";
                shadowImage = "images/wallH_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              case '}':         // BR
                asset = "images/wallBR";
                shadowImage = "images/wallH_shadow_1.png";
                assetType = GridElement.Object;
                assetDepth = 5.0;
                break;
             
              // Barrels are worth 150 points and may hide a powerup. Next(6) yields 0 to 5, and
              // only 0, 1 and 3 pick Speed, Wheel or Rocket, so three rolls in six carry one.
              case 'b':         // Barrel
                assetType = GridElement.Destructable;
                destructable = new Barrel("../images/barrel", 1, 1);
                destructable.Destroyed += new GameVisualEventHandler(destructable_Destroyed);
                destructable.Depth = 6.0;
                destructable.Value = 150;
                destructable.ShadowImage = "../images/barrel_shadow_1.png";
                ApplyShadow(destructable);
                int rnd = Common.Random.Next(6);
                switch (rnd)
                {
                  case 0:
                    powerup = CreatePowerup(PowerupType.Speed);
                    break;
                  case 1:
                    powerup = CreatePowerup(PowerupType.Wheel);
                    break;
                  case 3:
                    powerup = CreatePowerup(PowerupType.Rocket);
                    break;
                  default:
                    powerup = null;
                    break;
                }
                // The hidden powerup is not on a canvas yet; destructable_Destroyed places it when
                // the barrel is destroyed.
                destructable.Child = powerup;
                element = destructable;
                break;
              
              // Crates use the Barrel class with a box image and are worth 100. Next(7) yields 0
              // to 6, with 0 giving Shield and 2 giving Energy, so two rolls in seven hide a
              // powerup.
              case 'x':         // Crate
                assetType = GridElement.Destructable;
                destructable = new Barrel("../images/box", 1, 1);
                destructable.Destroyed += new GameVisualEventHandler(destructable_Destroyed);
                destructable.Depth = 6.0;
                destructable.Value = 100;
                destructable.ShadowImage = "../images/box_shadow_1.png";
                ApplyShadow(destructable);
                switch (Common.Random.Next(7))
                {
                  case 0:
                    powerup = CreatePowerup(PowerupType.Shield);
                    break;
                  case 2:
                    powerup = CreatePowerup(PowerupType.Energy);
                    break;
                  default:
                    powerup = null;
                    break;
                }
                destructable.Child = powerup;
                element = destructable;
                break;
              
              // Any other character leaves an empty, walkable cell.
              default:
                assetType = GridElement.Empty;
                break;
            }
            
            // Only the wall cases set a non-empty asset name.
            if (asset.Length > 0)
            {
              element = new Collidable("../" + asset, 1, 1);
              element.Depth = assetDepth;
              element.ShadowImage = "../" + shadowImage;
              ApplyShadow(element);
            }

            // UpdateZ runs after x and y are set, so it sees the element's final position.
            if (element != null)
            {
              element.x = pt.X;
              element.y = pt.Y;
              element.UpdateZ();
              _objects.Children.Add(element);
            }

            // Every character writes its cell, including players and camp sites; those stay Empty,
            // so tanks can path through start cells.
            _pathFindingMap.Grid[x, y] = new CellContent(assetType, element);
            pt.X += 32; 
            x++;
          }

          pt.Y += 32; 
          y++;
        }
      }
      while (reader.Read());

      // Only Empty and Bonus cells are walkable, so walls and crates block paths until their
      // destruction resets the cell.
      _pathFindingMap.WalkableTypes.Clear();
      _pathFindingMap.WalkableTypes.Add(GridElement.Empty);
      _pathFindingMap.WalkableTypes.Add(GridElement.Bonus);

      // CPU players choose their first target only at this point, once the whole grid and the
      // players list exist.
      foreach (Player p in _players)
      {
        if (p is CpuPlayer)
          ((CpuPlayer)p).MoveToNewTarget();
      }          
    }

    #endregion
    

    #region Powerup creation

    /// <summary>
    /// Every type is worth 200 points. A type without a case returns null, and only a non-null
    /// result gets depth 8 and a shadow.
    /// </summary>
    public Powerup CreatePowerup(PowerupType type)
    {
      Powerup powerup = null;

      switch (type)
      {
        case PowerupType.Energy:
          powerup = new Powerup("../images/powerupEnergy", 1, 1);
          powerup.Type = PowerupType.Energy;
          powerup.Value = 200;
          break;

        case PowerupType.Rocket:
          powerup = new Powerup("../images/powerupRocket", 1, 1);
          powerup.Type = PowerupType.Rocket;
          powerup.Value = 200;
          break;

        case PowerupType.Speed:
          powerup = new Powerup("../images/powerupSpeed", 1, 1);
          powerup.Type = PowerupType.Speed;
          powerup.Value = 200;
          break;

        case PowerupType.Wheel:
          powerup = new Powerup("../images/powerupWheel", 1, 1);
          powerup.Type = PowerupType.Wheel;
          powerup.Value = 200;
          break;

        case PowerupType.Shield:
          powerup = new Powerup("../images/powerupShield", 1, 1);
          powerup.Type = PowerupType.Shield;
          powerup.Value = 200;
          break;
      }

      if (powerup != null)
      {
        powerup.Depth = 8.0;
        powerup.ShadowImage = "../images/powerup_shadow.png";
        ApplyShadow(powerup);
      }
      
      return powerup;
    }



    #endregion


    #region Shadow and reflection disqualifiers

    /// <summary>
    /// Players and powerups get a 6.0 reflection with false as the last argument, and other
    /// elements get 10.0 with true; shadows use 6.0 for both groups. Elements that are already
    /// enabled are left alone, so a second call changes nothing.
    /// </summary>
    public void ApplyShadow(GameVisual element)
    {
      if (UseReflections)
      {
        if (element is Player || element is Powerup)
        {
          if (!element.IsReflectionEnabled())
            element.SetReflectionEnabledState(true, 6.0, false);
        }
        else
        {
          if (!element.IsReflectionEnabled())
            element.SetReflectionEnabledState(true, 10.0, true);
        }
      }
      else if (UseShadows)
      {
        if (element is Player || element is Powerup)
        {
          if (!element.IsShadowEnabled())
            element.SetShadowEnabledState(true, 6.0);
        }
        else
        {
          if (!element.IsShadowEnabled())
            element.SetShadowEnabledState(true, 6.0);
        }
      }
    } 

    #endregion


    #region Game borders

    /// <summary>
    /// Four invisible strips sit just outside a 544 by 480 pixel area, which is 17 by 15 cells of
    /// 32 pixels. They go on the objects canvas and into _borders, so human collision tests always
    /// include them.
    /// </summary>
    public void AddBorders()
    {
      Collidable col;

      // Top
      col = new Collidable("", 1, 1);
      col.x = -8;
      col.y = -8;
      col.Width = 552;
      col.Height = 8;
      _objects.Children.Add(col);
      _borders.Add(col);

      // Bottom
      col = new Collidable("", 1, 1);
      col.x = -8;
      col.y = 480;
      col.Width = 552;
      col.Height = 8;
      _objects.Children.Add(col);
      _borders.Add(col);

      // Left
      col = new Collidable("", 1, 1);
      col.x = -8;
      col.y = 0;
      col.Width = 8;
      col.Height = 480;
      _objects.Children.Add(col);
      _borders.Add(col);

      // Right
      col = new Collidable("", 1, 1);
      col.x = 544;
      col.y = 0;
      col.Width = 8;
      col.Height = 480;
      _objects.Children.Add(col);
      _borders.Add(col);
    }

    #endregion


    #region Create cpu player

    /// <summary>
    /// Unlike the human setup, CPU tanks also subscribe to target, enemy, cell and sight events,
    /// through which they query the level's map and players.
    /// </summary>
    public void AddCpuPlayer(int index, int gridX, int gridY)
    {
      // Create player
      CpuPlayer player = new CpuPlayer("../images/tank3", 1, 1);
      player.Index = index;
      player.WeaponType = WeaponType.MachineGun;
      player.GridX = gridX;
      player.GridY = gridY;

      // Six probe points on the 32-pixel tank: four near the corners, plus the midpoints of the
      // top and bottom edges.
      player.CollisionPoints = new Point[6];
      player.CollisionPoints[0] = new Point(3, 2);
      player.CollisionPoints[1] = new Point(27, 2);
      player.CollisionPoints[2] = new Point(3, 30);
      player.CollisionPoints[3] = new Point(27, 30);
      player.CollisionPoints[4] = new Point(15, 0);
      player.CollisionPoints[5] = new Point(15, 32);

      player.MoveStart += new GameVisualEventHandler(player_MoveStart);
      player.MoveEnd += new GameVisualEventHandler(player_MoveEnd);
      player.CanCharacterMove += new GameVisualEventHandler(player_CanCharacterMove);
      player.WeaponFire += new GameVisualEventHandler(player_WeaponFire);
      player.SelectTarget += new GameVisualEventHandler(player_SelectTarget);

      player.CharacterDied += new GameVisualEventHandler(player_CharacterDied);

      player.SelectEnemy += new GameVisualEventHandler(player_SelectEnemy);
      player.CharacterSelected += new GameVisualEventHandler(player_CharacterSelected);
      player.CheckExists += new GameVisualEventHandler(player_CheckExists);
      player.CheckCellIsEmpty += new GameVisualEventHandler(player_CheckCellIsEmpty);
      player.CanSeeTarget += new GameVisualEventHandler(player_CanSeeTarget);

      player.ShadowImage = "../images/tank_shadow_1.png";
      player.Depth = 4.0;
      ApplyShadow(player);

      // Add player to players list
      _players.Add(player);

      // Add player to canvas
      _objects.Children.Add(player);

      // Configure rotation
      SetPlayerRotation(player, index);

      // Set difficulty
      switch (_levelNo)
      {
        // Difficulty depends on the level and the index. For example, on level 4, index 2 gets 3,
        // index 3 gets 1, and indices 4 to 6 get 0. Levels above 5 leave the difficulty untouched.
        case 1: // Difficulty 1
          player.SetDifficulty(0);
          break;

        case 2: // Difficulty 1 / 2
          if (index == 1)
            player.SetDifficulty(1);
          else
            player.SetDifficulty(0);
          break;

        case 3: // Difficulty 1 / 2 / 3
          if (index == 1)
            player.SetDifficulty(1);
          else if (index == 2)
            player.SetDifficulty(2);
          else if (index == 3)
            player.SetDifficulty(1);
          else
            player.SetDifficulty(0);
          break;

        case 4: // Difficulty 2 / 3 / 4
          if (index == 1)
            player.SetDifficulty(2);
          else if (index == 2)
            player.SetDifficulty(3);
          else if (index == 3)
            player.SetDifficulty(1);
          else
            player.SetDifficulty(0);
          break;

        case 5: // Difficulty 3 / 4 / 5
          if (index == 1)
            player.SetDifficulty(3);
          else if (index == 2)
            player.SetDifficulty(4);
          else if (index == 3)
            player.SetDifficulty(2);
          else
            player.SetDifficulty(1);
          break;

        default:
          break;
      }
    }

    #endregion


    #region Create human player

    /// <summary>
    /// Builds a fresh human tank with ServerID -1 that is neither remote nor an enemy, then uses
    /// the same ConfigureHumanPlayer step as the carried-over path in Load.
    /// </summary>
    public void AddHumanPlayer(int index, int gridX, int gridY)
    {
      // Create player
      HumanPlayer player = new HumanPlayer("../images/tank", 1, 1);
      player.ServerID = -1;
      player.IsRemote = false;
      player.IsEnemy = false;

      player.CollisionPoints = new Point[6];
      player.CollisionPoints[0] = new Point(3, 2);
      player.CollisionPoints[1] = new Point(27, 2);
      player.CollisionPoints[2] = new Point(3, 30);
      player.CollisionPoints[3] = new Point(27, 30);
      player.CollisionPoints[4] = new Point(15, 0);
      player.CollisionPoints[5] = new Point(15, 32);

      player.Depth = 4.0;

      player.ShadowImage = "../images/tank_shadow_1.png";
      player.WeaponType = WeaponType.MachineGun;
      ApplyShadow(player);

      ConfigureHumanPlayer(index, player, gridX, gridY);
    }


    /// <summary>
    /// Subscribes only the six movement, fire, death and selection events, which are the same six
    /// that Cleanup detaches, so a player carried between levels has one set of handlers at a time.
    /// The last player configured becomes LocalPlayer.
    /// </summary>
    private void ConfigureHumanPlayer(int index, HumanPlayer player, int gridX, int gridY)
    {
      player.Index = index;
      player.GridX = gridX;
      player.GridY = gridY;

      player.MoveStart += new GameVisualEventHandler(player_MoveStart);
      player.MoveEnd += new GameVisualEventHandler(player_MoveEnd);
      player.CanCharacterMove += new GameVisualEventHandler(player_CanCharacterMove);
      player.WeaponFire += new GameVisualEventHandler(player_WeaponFire);

      player.CharacterDied += new GameVisualEventHandler(player_CharacterDied);
      player.CharacterSelected += new GameVisualEventHandler(player_CharacterSelected);

      // Add player to players list
      _players.Add(player);

      // Add player to canvas
      _objects.Children.Add(player);

      _localPlayer = player;
      _selected.Add(player);

      // Configure rotation
      SetPlayerRotation(player, index);

      // Runs after the index, grid cell and rotation are all set.
      player.InitAtPosition();
    }

    #endregion


    #region Player Rotation

    /// <summary>
    /// Index 1 faces 135 degrees; index 2 faces 315 on level 1 and 225 elsewhere; index 3 faces 45;
    /// index 4 faces 315; any other index faces 0.
    /// </summary>
    private void SetPlayerRotation(Player player, int index)
    {
      double rotation = 0;
      switch (index)
      {
        case 1:
          rotation = 135;
          break;
        case 2:
          if (_levelNo == 1)
            rotation = 315;
          else
            rotation = 225;
          break;
        case 3:
          rotation = 45;
          break;
        case 4:
          rotation = 315;
          break;
      }
      player.Rotation = rotation;
      player.UpdateLayout();
    }

    #endregion


    #region Player moving

    /// <summary>
    /// Stamps two dots in level coordinates at the tank's first two transformed points, each tagged
    /// with the current tick. Backward moves are stamped 20 ticks older so they fade sooner: at
    /// tick 100 they are stored as 80, start fading after tick 105 and are removed after tick 130.
    /// </summary>
    private void player_MoveEnd(object sender, GameVisualEventArgs e)
    {
      Player player = (Player)sender;
      int ticks = Common.Ticks;

      if (ShowTracks)
      {
        if (player.Moving == Moving.Backward)
          ticks -= 20;

        // Add track
        Stroke track = new Stroke();
        track.StylusPoints.Add(new StylusPoint(player.x + player.TransformedPoints[0].X, player.y + player.TransformedPoints[0].Y));
        track.DrawingAttributes.Color = this.TrackColor;
        track.DrawingAttributes.Width = 4;
        track.DrawingAttributes.Height = 4;
        _tracks.Strokes.Add(track);
        _tankTrackTicks.Add(new TankTrack(ticks, track));

        track = new Stroke();
        track.StylusPoints.Add(new StylusPoint(player.x + player.TransformedPoints[1].X, player.y + player.TransformedPoints[1].Y));
        track.DrawingAttributes.Color = this.TrackColor;
        track.DrawingAttributes.Width = 4;
        track.DrawingAttributes.Height = 4;
        _tracks.Strokes.Add(track);
        _tankTrackTicks.Add(new TankTrack(ticks, track));
      }
    }

    /// <summary>
    /// Recomputes the player's transformed points at the start of each move; player_MoveEnd reads
    /// the first two of them.
    /// </summary>
    private void player_MoveStart(object sender, GameVisualEventArgs e)
    {
      Player player = (Player)sender;
      player.UpdateTransformedPoints();
    }

    #endregion


    #region Game loop

    /// <summary>
    /// Call once per tick. The steps run in this order: age the tracks, advance the game-over
    /// countdown, update the overlay visuals, then update the objects.
    /// </summary>
    public void Update()
    {
      if (Paused)
        return;

      int i;
      GameVisual visual;

      // Remove old tracks
      for (i = _tankTrackTicks.Count - 1; i >= 0; i--)
      {
        // A stroke older than 50 ticks is removed, and one between 26 and 50 ticks old loses one
        // alpha step per Update, clamped at 0. Counting down lets RemoveAt run without skipping
        // entries.
        if (_tankTrackTicks[i].TickCreated < Common.Ticks - 50)
        {
          _tracks.Strokes.Remove(_tankTrackTicks[i].Stroke);
          _tankTrackTicks.RemoveAt(i);
        }
        else if (_tankTrackTicks[i].TickCreated < Common.Ticks - 25)
        {
          // Fade out
          int a = _tankTrackTicks[i].Stroke.DrawingAttributes.Color.A - 1;
          if (a < 0) a = 0;
          Color c = Color.FromArgb((byte)a, _tankTrackTicks[i].Stroke.DrawingAttributes.Color.R, _tankTrackTicks[i].Stroke.DrawingAttributes.Color.G, _tankTrackTicks[i].Stroke.DrawingAttributes.Color.B);
          _tankTrackTicks[i].Stroke.DrawingAttributes.Color = c;
        }
      }

      // A positive timer counts down once per unpaused Update. At zero, GameOver fires once,
      // because the timer then stays at 0 and later deaths no longer set it.
      if (_gameOverTimer > 0)
      {
        _gameOverTimer--;
        if (_gameOverTimer == 0)
        {
          if (_players.Count > 0)
          {
            PlayerWon = _players[0] is HumanPlayer;
            GameOver(_players[0], EventArgs.Empty);
          }
          else
          {
            PlayerWon = false;
            GameOver(null, EventArgs.Empty);
          }
          _gameOver = true;
        }
      }

      // Update overlay visuals
      for (i = _overlay.Children.Count - 1; i >= 0; i--)
      {
        // Every overlay child is cast to GameVisual, and this class adds only explosions and
        // debris there. Counting down lets a child remove itself through RemoveElement during its
        // own Update.
        visual = (GameVisual)_overlay.Children[i];
        visual.Update();
      }

      // Move visuals
      for (i = _objects.Children.Count - 1; i >= 0; i--)
      {
        // Object children are type-checked before the cast. After game over, human players freeze
        // while bullets, CPU tanks and other visuals keep moving.
        if (_objects.Children[i] is GameVisual)
        {
          visual = (GameVisual)_objects.Children[i];

          // if the game is over, only move non player objects
          if (!(_gameOver) || !(visual is HumanPlayer))
            visual.Update();
        }
      }
    }

    #endregion


    #region Cleanup

    /// <summary>
    /// Empties both canvases and the bookkeeping lists and drops the map. The local player's
    /// handlers are removed so the next level's Load can reconfigure the same HumanPlayer without
    /// it also calling into this level. Removing with a new delegate works because delegates
    /// compare by target and method.
    /// </summary>
    public void Cleanup()
    {
      _objects.Children.Clear();
      _overlay.Children.Clear();
      _pathFindingMap = null;
      _players.Clear();
      _selected.Clear();
      _campsites.Clear();
      if (_localPlayer != null)
      {
        _localPlayer.MoveStart -= new GameVisualEventHandler(player_MoveStart);
        _localPlayer.MoveEnd -= new GameVisualEventHandler(player_MoveEnd);
        _localPlayer.CanCharacterMove -= new GameVisualEventHandler(player_CanCharacterMove);
        _localPlayer.WeaponFire -= new GameVisualEventHandler(player_WeaponFire);
        _localPlayer.CharacterDied -= new GameVisualEventHandler(player_CharacterDied);
        _localPlayer.CharacterSelected -= new GameVisualEventHandler(player_CharacterSelected);
        _localPlayer = null;
      }
    }

    #endregion


    #region Destructable dying

    /// <summary>
    /// Handles destroyed barrels and crates: it removes the object, frees its grid cell, explodes
    /// at scale 1.5, and reveals any hidden child at the same spot. The Contains check keeps a
    /// child from being added twice.
    /// </summary>
    private void destructable_Destroyed(object sender, GameVisualEventArgs e)
    {
      Destructable destructable = (Destructable)sender;
      _objects.Children.Remove(destructable);
      _pathFindingMap.Grid[destructable.GridX, destructable.GridY] = CellContent.Empty();

      CreateBigExplosion(destructable, destructable.x, destructable.y, 1.5);

      // Show any child item that was attached to the destructable
      if (destructable.Child != null)
      {
        destructable.Child.x = destructable.x;
        destructable.Child.y = destructable.y;
        if (!_objects.Children.Contains(destructable.Child))
        {
          _objects.Children.Add(destructable.Child);
          // Registering the revealed powerup in _powerups is what lets CPU tanks collect it.
          if (destructable.Child is Powerup)
            _powerups.Add((Powerup)destructable.Child);
        }
      }

      // If the source is a bullet, award player the crate's value
      if (e.Source is Bullet)
      {
        // Kill credit goes to the bullet's owner. EnemyDied is called, a Player owner gains the
        // object's Value and BonusCollected fires, and the barrel sound is chosen by the owner's
        // index minus 1.
        Bullet bullet = (Bullet)e.Source;
        bullet.Owner.EnemyDied();
        if (bullet.Owner is Player)
        {
          ((Player)bullet.Owner).Score += destructable.Value;
          BonusCollected(bullet.Owner, EventArgs.Empty);
        }

        Common.PlaySound(SoundsBarrel[bullet.Owner.Index - 1]);
      }

      AddDirt(destructable);
    }

    /// <summary>
    /// Dirt goes on the background canvas, which Update never walks, so it is drawn but neither
    /// updated nor tested for collisions. Player dirt uses dirt2 shifted 12 pixels up and left;
    /// other dirt sits at the object's position.
    /// </summary>
    private void AddDirt(Destructable destructable)
    {
      // Add dirt below
      Dirt dirt;
      if (destructable is Player)
      {
        dirt = new Dirt("../images/dirt2", 1, 1);
        dirt.x = destructable.x - 12;
        dirt.y = destructable.y - 12;
        dirt.Opacity = 0.5;
      }
      else
      {
        dirt = new Dirt("../images/dirt", 1, 1);
        dirt.x = destructable.x;
        dirt.y = destructable.y;
        dirt.Opacity = 0.5;
      }
      _background.Children.Add(dirt);
    } 

    #endregion


    #region Player dying

    /// <summary>
    /// Every death explodes at scale 2.5 and plays the player explosion sound, but removal from the
    /// list, dropped bonuses and dirt happen only before game over.
    /// </summary>
    private void player_CharacterDied(object sender, GameVisualEventArgs e)
    {
      Character player = (Character)sender;
      CreateBigExplosion(player, player.x, player.y, 2.5);
      Common.PlaySound(SoundPlayerExp);

      // Remove player from players list
      if (!(_gameOver) && player is Player)
      {
        _players.Remove((Player)player);
        // Starts a 300-update countdown once the local player is gone or a single player remains.
        // With the human and two CPUs alive, the human's death starts it at once, while a CPU's
        // death starts it only after the other CPU is also gone.
        if (!(_players.Contains(_localPlayer)) || _players.Count == 1)
          _gameOverTimer = 300;

        // drop bonuses
        DropPlayerBonuses(player as Player);

        // Add dirt
        AddDirt(player);
      }

      // Remove player from canvas
      _objects.Children.Remove(player);

      // If the source is a bullet, award the owner the players value
      if (e.Source is Bullet)
      {
        Bullet bullet = (Bullet)e.Source;
        bullet.Owner.EnemyDied();
        if (bullet.Owner is Player)
        {
          ((Player)bullet.Owner).Score += player.Value;
          BonusCollected(bullet.Owner, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Scatters one powerup per Speed, Wheel, Energy and Shield pickup, plus one Rocket per ten
    /// rocket pickups, so 25 gives 2. Each drop needs an empty cell nearby or it is lost.
    /// </summary>
    private void DropPlayerBonuses(Player player)
    {
      int i;
      int x, y;
      int rockets = 0;

      if (player.RocketPickups > 0)
        rockets = player.RocketPickups / 10;

      for (i = 0; i < player.SpeedPickups; i++)
      {
        GetRandomDropPosition(player, out x, out y);
        if (x >= 0 && y >= 0)
          DropBonus(PowerupType.Speed, x, y);
      }
      for (i = 0; i < player.WheelPickups; i++)
      {
        GetRandomDropPosition(player, out x, out y);
        if (x >= 0 && y >= 0)
          DropBonus(PowerupType.Wheel, x, y);
      }
      for (i = 0; i < player.EnergyPickups; i++)
      {
        GetRandomDropPosition(player, out x, out y);
        if (x >= 0 && y >= 0)
          DropBonus(PowerupType.Energy, x, y);
      }
      for (i = 0; i < rockets; i++)
      {
        GetRandomDropPosition(player, out x, out y);
        if (x >= 0 && y >= 0)
          DropBonus(PowerupType.Rocket, x, y);
      }
      for (i = 0; i < player.ShieldPickups; i++)
      {
        GetRandomDropPosition(player, out x, out y);
        if (x >= 0 && y >= 0)
          DropBonus(PowerupType.Shield, x, y);
      }
    }

    /// <summary>
    /// Marks the cell as Bonus, which Load made walkable, so CPU paths can reach the drop.
    /// </summary>
    private void DropBonus(PowerupType type, int x, int y)
    {
      _pathFindingMap.Grid[x, y] = new CellContent(GridElement.Bonus, null);

      // Create powerup
      Powerup powerup = CreatePowerup(type);
      powerup.GridX = x;
      powerup.GridY = y;
      powerup.UpdateZ();

      // Add to objects list
      _objects.Children.Add(powerup);

      // Add to powerups list
      _powerups.Add(powerup);
    }

    private void GetRandomDropPosition(Player player, out int x, out int y)
    {
      int i;
      x = -1;
      y = -1;

      // Up to five random cells in a 6 by 6 window, from -3 to +2 around the tank, are tried. If
      // none is Empty, -1 is returned, and nothing is dropped.
      for (i = 0; i < 5; i++)
      {
        x = player.GridX - 3 + Common.Random.Next(6);
        y = player.GridY - 3 + Common.Random.Next(6);

        if (_pathFindingMap.Get(x, y).Type == GridElement.Empty)
          break;
      }
      // The last tried cell is checked again because the loop also ends, without a break, after
      // five misses.
      if (_pathFindingMap.Get(x, y).Type != GridElement.Empty)
        x = y = -1;
    } 

    #endregion


    #region Pathfinding events

    /// <summary>
    /// Makes the first selected human player target the sender, so _selected must not be empty.
    /// </summary>
    private void player_CharacterSelected(object sender, GameVisualEventArgs e)
    {
      _selected[0].SetEnemy((Character)sender);
    }

    /// <summary>
    /// A CPU forgets its enemy once that enemy has left the objects canvas, for example after it
    /// was destroyed or picked up.
    /// </summary>
    private void player_CheckExists(object sender, GameVisualEventArgs e)
    {
      CpuPlayer player = (CpuPlayer)sender;

      if (!_objects.Children.Contains(player.Enemy))
        player.Enemy = null;
    }

    /// <summary>
    /// Cancel is set to true when TestLOS reports no clear line between the two cells, so here
    /// Cancel means the target is hidden.
    /// </summary>
    void player_CanSeeTarget(object sender, GameVisualEventArgs e)
    {
      CpuPlayer player = (CpuPlayer)sender;
      Destructable destructable = (Destructable)e.Source;
      e.Cancel = !_pathFindingMap.TestLOS(player.GridX, player.GridY, destructable.GridX, destructable.GridY);
      Common.Debug("Can see target: " + e.Cancel.ToString());
    }

    /// <summary>
    /// Path points are in pixels, so dividing by 32 gives cells: (64, 96) is cell (2, 3). With a
    /// single path point both checks use the same cell. Any other player standing on either cell
    /// cancels the move. Path must hold at least one point.
    /// </summary>
    void player_CheckCellIsEmpty(object sender, GameVisualEventArgs e)
    {
      CpuPlayer player = (CpuPlayer)sender;
      int x, y, x2, y2;
      x = (int)(player.Path[0].X / 32);
      y = (int)(player.Path[0].Y / 32);

      x2 = x;
      y2 = y;

      if (player.Path.Count > 1)
      {
        x2 = (int)(player.Path[1].X / 32);
        y2 = (int)(player.Path[1].Y / 32);
      }
      
      foreach (Player p in _players)
      {
        if (p != player)
        {
          if ((p.GridX == x && p.GridY == y) || (p.GridX == x2 && p.GridY == y2))
          {
            e.Cancel = true;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Every destructable except the asking tank, including other tanks, gets its grid distance
    /// stored in GCost, and the sort then puts the nearest first.
    /// </summary>
    private void player_SelectEnemy(object sender, GameVisualEventArgs e)
    {
      CpuPlayer player = (CpuPlayer)sender;
      List<Destructable> items = new List<Destructable>();
      Destructable destructable;
      GameVisual visual;

      // Add all items
      foreach(GameVisual v in _objects.Children)
      {
        if (v is Destructable && v != player)
        {
          visual = (GameVisual)v;
          destructable = (Destructable)visual;
          destructable.GCost = Common.GetDistanceValue(player.GridX, player.GridY, destructable.GridX, destructable.GridY);
          items.Add((Destructable)visual);
        }
      }

      // Sort the all items
      items.Sort(SortDestructablesByDistanceCallbackDesc);

      player.SelectNextTarget(items);
    }

    /// <summary>
    /// Compares GCost in ascending order, so smaller distances sort first.
    /// </summary>
    private int SortDestructablesByDistanceCallbackDesc(Destructable a, Destructable b)
    {
      return a.GCost.CompareTo(b.GCost);
    }

    /// <summary>
    /// A powerup is approached on its own cell; other targets get a nearby cell from
    /// GetCellNearTarget at Medium range. A negative x means no cell was found, and the tank stops
    /// instead of getting a path.
    /// </summary>
    private void player_SelectTarget(object sender, GameVisualEventArgs e)
    {
      CpuPlayer player = (CpuPlayer)sender;
      Destructable destructable;

      destructable = e.Source as Destructable;

      if (destructable == null)
        return;

      int x = 0, y = 0;

      if (e.Source is Powerup)
      {
        x = destructable.GridX;
        y = destructable.GridY;
      }
      else
      {
        _pathFindingMap.GetCellNearTarget(destructable.GridX, destructable.GridY, player.GridX, player.GridY, TargetMovePosition.Medium, out x, out y);
      }

      if (x >= 0)
      {
        Common.Debug("Calculating new path: " + player.Index.ToString());
        player.SetPath(_pathFindingMap.FindPath(player.GridX, player.GridY, x, y), false);
      }
      else
      {
        player.Stop();
      }
    }

    #endregion


    #region Weapons

    /// <summary>
    /// Shots start at the tank's centre and travel along the up vector (0, -1) as GetDirection
    /// turns it. Sounds use the player's index minus 1: the machine gun plays from SoundsBullet and
    /// any other weapon from SoundsRocket.
    /// </summary>
    private void player_WeaponFire(object sender, GameVisualEventArgs e)
    {
      Player player = (Player)sender;
      CreateWeaponFire(player, player.WeaponType, player.x + player.Width * 0.5, player.y + player.Height * 0.5, player.GetDirection(new Point(0, -1)), player.Rotation);

      if (player is HumanPlayer)
        BonusCollected(player, EventArgs.Empty);

      if (player.WeaponType == WeaponType.MachineGun)
        Common.PlaySound(SoundsBullet[player.Index - 1]);
      else
        Common.PlaySound(SoundsRocket[player.Index - 1]);
    }

    /// <summary>
    /// Machine-gun rounds move 6 per step with strength 0.14, rockets move 5 with 0.7, and shells
    /// move 5 with 0.4. The single collision point is the middle of the bullet's leading edge.
    /// </summary>
    private Bullet CreateWeaponFire(Player player, WeaponType type, double x, double y, Point dir, double rotation)
    {
      Bullet bullet = null;
      Point start, end;

      // Create visual
      switch (type)
      {
        case WeaponType.MachineGun:
          bullet = new Bullet("../images/bullet", 1, 1);
          bullet.Speed = new Point(6, 6);
          bullet.Strength = 0.14;
          bullet.Width = 4;
          bullet.Height = 4;
          break;
        case WeaponType.Rocket:
          bullet = new Rocket("../images/rocket", 1, 1);
          bullet.Speed = new Point(5, 5);
          bullet.Strength = 0.7;
          bullet.Width = 30;
          bullet.Height = 32;
          break;
        case WeaponType.TankShell:
          bullet = new Bullet("../images/shell", 1, 1);
          bullet.Speed = new Point(5, 5);
          bullet.Strength = 0.4;
          break;
      }

      bullet.Type = type;

      if (bullet != null)
      {
        bullet.Direction = dir;
        bullet.Rotation = rotation;
        bullet.x = x;
        bullet.y = y;
        bullet.CollisionPoints = new Point[1];
        bullet.CollisionPoints[0] = new Point(bullet.Width * 0.5, 0);
        bullet.CanElementMove += new GameVisualEventHandler(visual_CanElementMove);
        bullet.Owner = player;
        bullet.Index = _nextBulletIndex;
        _nextBulletIndex++;

        // The bullet is inserted at the front of the objects collection, and a rocket is then
        // moved to the firing tank's top-left corner instead of its centre.
        _objects.Children.Insert(0, bullet);
        if (type == WeaponType.Rocket)
        {
          bullet.x = player.x;
          bullet.y = player.y;
        }

        // Find all items in path
        bullet.ItemsInPath = new List<Collidable>();
        // Obstacles are gathered once: every collidable except players and powerups that a
        // 1000-pixel ray from the bullet's tip crosses. Per-step checks then test only this list,
        // while players are tested from _players on every step because they move.
        bullet.UpdateTransformedPoints();
        start = new Point(bullet.x + bullet.TransformedPoints[0].X, bullet.y + bullet.TransformedPoints[0].Y);
        end = new Point(start.X + bullet.Direction.X * 1000, start.Y + bullet.Direction.Y * 1000);
        foreach (GameVisual visual in _objects.Children)
        {
          if (visual is Collidable && !(visual is Player) && !(visual is Powerup))
            if (Common.SegmentIntersectRectangle(start, end, visual))
              bullet.ItemsInPath.Add((Collidable)visual);
        }
      }

      return bullet;
    }

    /// <summary>
    /// Runs before each bullet step with the segment the bullet is about to travel, from its tip to
    /// the tip plus direction times speed. Leaving the 544 by 480 area, touching a listed obstacle,
    /// or touching another player ends the bullet: it is removed, it explodes, and Cancel is set.
    /// </summary>
    void visual_CanElementMove(object sender, GameVisualEventArgs e)
    {
      Bullet visual = (Bullet)sender;
      visual.UpdateTransformedPoints();
      int i;
      Point start = new Point(visual.x + visual.TransformedPoints[0].X, visual.y + visual.TransformedPoints[0].Y);
      Point end = new Point(start.X + visual.Direction.X * visual.Speed.X, start.Y + visual.Direction.Y * visual.Speed.Y);

      // Check against borders
      if (start.X < 0 || start.X > 544 || start.Y < 0 || start.Y > 480)
      {
        e.Cancel = true;
        _objects.Children.Remove(visual);
        visual.Explode(null);
        CreateExplosion(start.X, start.Y, 0, visual.GetExplosionScale());
        PlayBulleHitSound(visual);
        return;
      }

      // Check all items
      for (i = visual.ItemsInPath.Count - 1; i >= 0; i--)
      {
        // Obstacles already gone from the canvas are pruned, and counting down keeps RemoveAt from
        // skipping entries.
        if (!(_objects.Children.Contains(visual.ItemsInPath[i])))
        {
          visual.ItemsInPath.RemoveAt(i);
        }
        else if (Common.SegmentIntersectRectangle(start, end, visual.ItemsInPath[i]))
        {
          e.Cancel = true;
          _objects.Children.Remove(visual);
          visual.Explode(null);
          CreateExplosion(start.X, start.Y, 0, visual.GetExplosionScale());
          PlayBulleHitSound(visual);

          // Only destructables take damage; a wall just stops the bullet.
          if (visual.ItemsInPath[i] is Destructable)
          {
            ((Destructable)visual.ItemsInPath[i]).Hit(visual);
          }
          visual.ItemsInPath.Clear();
          break;
        }
      }

      // Check all players
      for (i = _players.Count - 1; i >= 0; i--)
      {
        // The owner is skipped so a shot cannot hit the tank that fired it; the player that is
        // struck gets WeaponHit and is passed to Explode.
        if (_players[i] != visual.Owner && Common.SegmentIntersectRectangle(start, end, _players[i]))
        {
          e.Cancel = true;
          _objects.Children.Remove(visual);
          visual.Explode(_players[i]);
          _players[i].WeaponHit(visual);
          CreateExplosion(start.X, start.Y, 0, visual.GetExplosionScale());
          PlayBulleHitSound(visual);
          break;
        }
      }
    }

    /// <summary>
    /// Only rockets play a hit sound.
    /// </summary>
    private void PlayBulleHitSound(Bullet bullet)
    {
      if (bullet.Type == WeaponType.Rocket)
        Common.PlaySound(SoundsHit[bullet.Owner.Index - 1]);
    }

    #region Explosions
    /// <summary>
    /// Throws debris first, then places four blasts diagonally 10 to 14 pixels from the point, each
    /// with a random wait from 0 to 14.
    /// </summary>
    private void CreateBigExplosion(Destructable destructable, double x, double y, double scale)
    {
      Random r = Common.Random;
      CreateDebris(destructable, x, y);
      CreateExplosion(x - (10 + r.Next(5)), y - (10 + r.Next(5)), r.Next(15), scale);
      CreateExplosion(x + (10 + r.Next(5)), y - (10 + r.Next(5)), r.Next(15), scale);
      CreateExplosion(x - (10 + r.Next(5)), y + (10 + r.Next(5)), r.Next(15), scale);
      CreateExplosion(x + (10 + r.Next(5)), y + (10 + r.Next(5)), r.Next(15), scale);
    }

    /// <summary>
    /// Only players and Barrel objects, which include crates, throw debris: 3 to 5 pieces, or 6 to
    /// 8 for a player. Image names append _1_exp and a number to the source image; a player's first
    /// piece uses 1 and the rest use 2 or 3, while a barrel's pieces use 1 to 3.
    /// </summary>
    private void CreateDebris(Destructable destructable, double x, double y)
    {
      int numItems = 3 + Common.Random.Next(3);
      Debris debris;

      if (destructable is Player)
        numItems += 3;

      if (destructable is Player || destructable is Barrel)
      {
        for (int i = 0; i < numItems; i++)
        {
          int num;
          if (destructable is Player)
          {
            if (i == 0)
            {
              num = 1;
            }
            else
            {
              num = Common.Random.Next(2) + 2;
            }
          }
          else
          {
            num = Common.Random.Next(3) + 1;
          }
          debris = new Debris(destructable.OriginalImageString + "_1_exp" + num.ToString(), 1, 1);
          // Pieces start 1 to 5 pixels left of x and spin at -10 to 10. They fly in a random
          // direction with each axis between -1 and 1, at speeds from 0 to 5.
          debris.x = x + (Common.Random.Next(5) - 5);
          debris.y = y;
          debris.RotationSpeed = Common.Random.NextDouble() * 20 - 10;
          debris.Direction = new Point((Common.Random.NextDouble() * 2) - 1, (Common.Random.NextDouble() * 2) - 1);
          debris.Speed = new Point(Common.Random.NextDouble() * 5, Common.Random.NextDouble() * 5);
          debris.RemoveElement += new GameVisualEventHandler(exp_RemoveElement);
          _overlay.Children.Add(debris);
        }
      }
    }

    /// <summary>
    /// A scale of exactly 0.3 switches to the exp2 image, passing 4 instead of 16, with an 8-pixel
    /// offset, half opacity and scale 1. Any other scale uses exp with 16 and a 32-pixel offset.
    /// The explosion removes itself from the overlay through RemoveElement.
    /// </summary>
    private Explosion CreateExplosion(double x, double y, int wait, double scale)
    {
      Explosion exp;
      string expImage = "exp";
      int expSize = 16;
      int expOffset = 32;
      double expOpacity = 1.0;

      if (scale == 0.3)
      {
        expImage = "exp2";
        expSize = 4;
        expOffset = 8;
        scale = 1.0;
        expOpacity = 0.5;
      }

      // Add the explosion
      exp = new Explosion("../images/" + expImage, expSize, 2);
      exp.Opacity = expOpacity;
      exp.ScaleTransform.ScaleX = scale;
      exp.ScaleTransform.ScaleY = scale;
      exp.x = x - expOffset;
      exp.y = y - expOffset;
      exp.Wait = wait;
      exp.RemoveElement += new GameVisualEventHandler(exp_RemoveElement);
      _overlay.Children.Add(exp);

      return exp;
    }

    /// <summary>
    /// Shared by explosions and debris, which both live on the overlay.
    /// </summary>
    private void exp_RemoveElement(object sender, GameVisualEventArgs e)
    {
      GameVisual exp = (GameVisual)sender;
      _overlay.Children.Remove(exp);
    }
    #endregion

    #endregion


    #region Collision

    /// <summary>
    /// CPU tanks are never blocked here; they only collect powerups they touch. Human tanks are
    /// tested against nearby collidables and either pick up a powerup or are stopped.
    /// </summary>
    private void player_CanCharacterMove(object sender, GameVisualEventArgs e)
    {
      Player player = (Player)sender;
      Collidable collidable;
      int collide = -1;

      if (player is CpuPlayer)
      {
        // Check powerups
        for (int i = _powerups.Count - 1; i >= 0; i--)
        {
          // PickUp must also succeed, so a tank that declines a powerup leaves it on the field;
          // other players targeting a taken powerup drop it as their enemy.
          if (player.HitTest(_powerups[i]) && player.PickUp(_powerups[i]))
          {
            PlayPowerupSound(_powerups[i]);
            _objects.Children.Remove(_powerups[i]);
            _pathFindingMap.Grid[_powerups[i].GridX, _powerups[i].GridY] = CellContent.Empty();

            foreach (Player p in _players)
            {
              if (p.Enemy == _powerups[i] && player != p)
                p.SetEnemy(null);
            }
            _powerups.Remove(_powerups[i]);
          }
        }
      }
      else if (player is HumanPlayer)
      {
        // Candidates are gathered only when the args have none yet: the borders plus every
        // collidable that passes the rough test. Repeated checks with the same args reuse that
        // list.
        if (e.Collidables == null)
        {
          e.Collidables = new List<Collidable>();
          e.Collidables.AddRange(_borders);
          for (int i = _objects.Children.Count - 1; i >= 0; i--)
          {
            if (_objects.Children[i] is Collidable && _objects.Children[i] != player)
            {
              collidable = (Collidable)_objects.Children[i];
              if (player.RoughHitTest(collidable) && !e.Collidables.Contains(collidable))
                e.Collidables.Add(collidable);
            }
          }
        }

        foreach (Collidable col in e.Collidables)
        {
          // The probe range depends on the direction of movement; when Moving is neither Forward
          // nor Backward, collide stays -1 and nothing happens.
          switch (player.Moving)
          {
            case Moving.Forward:
              collide = player.HitTest(col, 0, 2);
              break;
            case Moving.Backward:
              collide = player.HitTest(col, 2, 2);
              break;
          }

          // Only the first colliding candidate is handled. A powerup is taken if PickUp agrees and
          // adds its Value to the score; anything else cancels the move. The break right after
          // Remove also stops the foreach before it would iterate over the changed list.
          if (collide >= 0)
          {
            if (col is Powerup)
            {
              if (player.PickUp((Powerup)col))
              {
                PlayPowerupSound((Powerup)col);
                e.Collidables.Remove(col);
                _objects.Children.Remove(col);
                _powerups.Remove((Powerup)col);
                if (col is Powerup)
                  player.Score += ((Powerup)col).Value;

                if (player is HumanPlayer)
                  BonusCollected(player, EventArgs.Empty);

                foreach (Player p in _players)
                {
                  if (p.Enemy == col && player != p)
                    p.SetEnemy(null);
                }
              }
            }
            else
            {
              e.Cancel = true;
            }

            break;
          }
        }
      }
    }

    /// <summary>
    /// Chooses the pickup sound by type; a type without a case plays nothing.
    /// </summary>
    private void PlayPowerupSound(Powerup powerup)
    {
      switch (powerup.Type)
      {
        case PowerupType.Energy:
          Common.PlaySound(SoundEnergyPickup);
          break;
        case PowerupType.Rocket:
          Common.PlaySound(SoundMissilePickup);
          break;
        case PowerupType.Shield:
          Common.PlaySound(SoundShieldPickup);
          break;
        case PowerupType.Speed:
          Common.PlaySound(SoundSpeedPickup);
          break;
        case PowerupType.Wheel:
          Common.PlaySound(SoundWheelPickup);
          break;
      }
    }

    #endregion


    #region Controls

    /// <summary>
    /// Keys go to the local player only while the game runs and that player is alive. _localPlayer
    /// must be set, so these handlers belong between Load and Cleanup.
    /// </summary>
    public void MainPage_KeyDown(object sender, KeyEventArgs e)
    {
      if (!(_gameOver) && !(_localPlayer.IsDead))
        _localPlayer.KeyDown(e.Key);
    }

    public void MainPage_KeyUp(object sender, KeyEventArgs e)
    {
      if (!(_gameOver) && !(_localPlayer.IsDead))
        _localPlayer.KeyUp(e.Key);
    }

    #endregion


    #region Test methods

    /// <summary>
    /// Debug aid: clears the testing canvas and adds one point image per entry.
    /// </summary>
    private void DrawPoints(List<Point> points)
    {
      _testing.Children.Clear();
      Image img;
      foreach (Point p in points)
      {
        img = new Image();
        img.Source = new BitmapImage(new Uri("../images/point.png", UriKind.Relative));
        img.Stretch = Stretch.None;
        _testing.Children.Add(img);
      }
    }

    /// <summary>
    /// Debug aid: draws a translucent 32-pixel cyan square at each pixel point of the CPU's path.
    /// </summary>
    private void DrawTarget(CpuPlayer player)
    {
      _testing.Children.Clear();
      Rectangle rect;
      foreach (Point p in player.Path)
      {
        rect = new Rectangle()
        {
          Fill = new SolidColorBrush(Color.FromArgb(64, 0, 255, 255)),
          Width = 32,
          Height = 32
        };
        Canvas.SetLeft(rect, p.X);
        Canvas.SetTop(rect, p.Y);
        _testing.Children.Add(rect);
      }
    }

    /// <summary>
    /// Debug aid: shows cell types at half opacity, green for Empty, red for Object and black for
    /// anything else, reading a fixed 16 by 20 range of the grid.
    /// </summary>
    private void ShowPathFindingMap(PathFindingMap map)
    {
      _pathFinding.Children.Clear();
      _pathFinding.Opacity = 0.5;
      StackPanel panel;
      Rectangle rect;
      Color colr;

      for (int x = 0; x < 16; x++)
      {
        panel = new StackPanel() { Orientation = Orientation.Horizontal };
        _pathFinding.Children.Add(panel);

        for (int y = 0; y < 20; y++)
        {
          switch (map.Grid[x, y].Type)
          {
            case GridElement.Empty:
              colr = Colors.Green;
              break;
            case GridElement.Object:
              colr = Colors.Red;
              break;
            default:
              colr = Colors.Black;
              break;
          }

          rect = new Rectangle()
          {
            Width = 32,
            Height = 32,
            Fill = new SolidColorBrush(colr)
          };
          panel.Children.Add(rect);
        }
      }

    }

    #endregion


    #region Private methods

    // Use reflection to obtain property
    private object GetProperty(object obj, string propertyName)
    {
      // Looks up a public property on the runtime type; for an unknown name prop is null, and the
      // next line throws NullReferenceException.
      PropertyInfo prop = obj.GetType().GetProperty(propertyName);
      return prop.GetValue(obj, null);
    } 

    #endregion
  }
}
