// Stand-in for the Silverlight runtime: storyboards on the frame clock. Each frame the host runs
// moves every running storyboard on by 1/60 s, applies its animations and raises Completed when
// it ends.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Windows.Media.Animation
{
	public abstract class Timeline : DependencyObject
	{
		protected Timeline() { BeginTime = TimeSpan.Zero; }

		public TimeSpan? BeginTime { get; set; }
		public Duration Duration { get; set; }
		public event EventHandler Completed;

		internal void OnCompleted()
		{
			if (Completed != null) Completed(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Moves a double from From (else the value it starts at) to To over its Duration, 1 s when
	/// none is given.
	/// </summary>
	public sealed class DoubleAnimation : Timeline
	{
		public double? From { get; set; }
		public double? To { get; set; }

		internal DependencyObject Target;
		internal DependencyProperty Property;
		internal double Start;

		internal TimeSpan Length
		{
			get { return Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromSeconds(1); }
		}
	}

	public sealed class TimelineCollection : Collection<Timeline> { }

	public sealed class Storyboard : Timeline
	{
		public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
		public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
		static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);
		static readonly List<Storyboard> Running = new List<Storyboard>();
		/// <summary>
		/// Frames run since Begin; 60 make a second.
		/// </summary>
		int _frames;

		public Storyboard() { Children = new TimelineCollection(); }

		public TimelineCollection Children { get; private set; }

		/// <summary>
		/// The element whose name scope TargetName is looked up in: the markup's root.
		/// </summary>
		internal FrameworkElement NameScopeOwner { get; set; }

		public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetValue(TargetProperty, target); }
		public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
		public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }

		/// <summary>
		/// Starts from the beginning; targets are looked up now.
		/// </summary>
		public void Begin()
		{
			foreach (DoubleAnimation animation in Children.OfType<DoubleAnimation>())
			{
				animation.Target = (DependencyObject)animation.GetValue(TargetProperty);
				var name = (string)animation.GetValue(TargetNameProperty);
				if (animation.Target == null && name != null && NameScopeOwner != null)
				{
					animation.Target = NameScopeOwner.FindName(name) as DependencyObject;
				}
				if (animation.Target == null)
				{
					throw new InvalidOperationException("Cannot resolve TargetName " + name + ".");
				}
				// "(UIElement.Opacity)" and "Opacity" both name the Opacity property.
				string path = ((PropertyPath)animation.GetValue(TargetPropertyProperty)).Path.Trim('(', ')');
				animation.Property = DependencyProperty.Find(animation.Target.GetType(), path.Substring(path.LastIndexOf('.') + 1));
				if (animation.Property == null)
				{
					throw new InvalidOperationException("Cannot resolve TargetProperty " + path + ".");
				}
				animation.Start = animation.From ?? (double)animation.Target.GetValue(animation.Property);
			}
			_frames = 0;
			if (!Running.Contains(this))
			{
				Running.Add(this);
			}
		}

		/// <summary>
		/// Moves every running storyboard on by one frame; each that ends is taken off and its
		/// Completed raised through invoke.
		/// </summary>
		internal static void Tick(Action<Action> invoke)
		{
			foreach (Storyboard storyboard in Running.ToArray())
			{
				if (storyboard.Advance())
				{
					Running.Remove(storyboard);
					invoke(storyboard.OnCompleted);
				}
			}
		}

		internal static void Reset()
		{
			Running.Clear();
		}

		bool Advance()
		{
			_frames++;
			double elapsed = _frames / 60.0;
			double end = 0;
			foreach (DoubleAnimation animation in Children.OfType<DoubleAnimation>())
			{
				double begin = (BeginTime.GetValueOrDefault() + animation.BeginTime.GetValueOrDefault()).TotalSeconds;
				double length = animation.Length.TotalSeconds;
				end = Math.Max(end, begin + length);
				if (elapsed < begin)
				{
					continue;
				}
				double progress = length > 0 ? Math.Min(1, (elapsed - begin) / length) : 1;
				double to = animation.To ?? animation.Start;
				animation.Target.SetValue(animation.Property, animation.Start + (to - animation.Start) * progress);
			}
			return elapsed >= end - 1e-9;
		}
	}
}
