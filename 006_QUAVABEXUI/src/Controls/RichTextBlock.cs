/*
 * Renders a XAML string as the inline content of a TextBlock and turns selected or marked text
 * white, either right away or deferred. Changes to Xaml, IsSelected or IsMarked all go through
 * UpdateXamlDeffered, which picks one of three modes: ShouldDeferBlocks queues the control for a
 * shared 100 ms timer, ShouldDeferSingle posts one dispatcher callback per control, and otherwise
 * it renders at once. In every mode UpdateXaml does the actual rendering. The timer and the two
 * queues are static, so they are shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.UI.Controls
{
	/// <summary>
	///     Ein mit XAML formatierbarer TextBlock.
	/// </summary>
	public class RichTextBlock : TextBlock
	{
		#region Constructors

		/// <summary>
		/// The timer is created on Application.Current.Dispatcher, so an application must exist
		/// before the first instance is used. Only this single timer drives the deferred renders
		/// for every instance.
		/// </summary>
		static RichTextBlock()
		{
			XamlProperty = DependencyProperty.Register(nameof(Xaml), typeof(string), typeof(RichTextBlock), new PropertyMetadata(null, new PropertyChangedCallback(OnXamlChanged)));
			IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(RichTextBlock), new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedChanged)));
			IsMarkedProperty = DependencyProperty.Register(nameof(IsMarked), typeof(bool), typeof(RichTextBlock), new PropertyMetadata(false, new PropertyChangedCallback(OnIsMarkedChanged)));
			ShouldDeferSingleProperty = DependencyProperty.Register(nameof(ShouldDeferSingle), typeof(bool), typeof(RichTextBlock), new PropertyMetadata(false));
			ShouldDeferBlocksProperty = DependencyProperty.Register(nameof(ShouldDeferBlocks), typeof(bool), typeof(RichTextBlock), new PropertyMetadata(false));
			SkipUpdateProperty = DependencyProperty.Register(nameof(SkipUpdate), typeof(bool), typeof(RichTextBlock), new PropertyMetadata(false));

			updateDeffered = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher)
			{
				Interval = TimeSpan.FromMilliseconds(BLOCK_UPDATE_DELAY)
			};
			updateDeffered.Tick += UpdateDeffered_Tick;
		}

		#endregion Constructors
		#region Fields

		public static readonly DependencyProperty IsMarkedProperty;
		public static readonly DependencyProperty IsSelectedProperty;
		public static readonly DependencyProperty ShouldDeferBlocksProperty;
		public static readonly DependencyProperty ShouldDeferSingleProperty;
		public static readonly DependencyProperty SkipUpdateProperty;
		public static readonly DependencyProperty XamlProperty;
		/// <summary>
		/// Holds the controls waiting for the next timer tick. The counter only records repeated
		/// requests and is never read.
		/// </summary>
		static ConcurrentDictionary<RichTextBlock, int> updates = new ConcurrentDictionary<RichTextBlock, int>();
		/// <summary>
		/// Holds controls that already have a single Normal-priority callback posted. The stored
		/// string is what that callback renders.
		/// </summary>
		static ConcurrentDictionary<RichTextBlock, string> pendingUpdates = new ConcurrentDictionary<RichTextBlock, string>();

		const int BLOCK_UPDATE_DELAY = 100;

		/// <summary>
		/// Once this many single updates are waiting, they are folded into the timer queue instead.
		/// </summary>
		const int BLOCK_UPDATE_JOIN_COUNT = 10;

		static DispatcherTimer updateDeffered;

		XamlFormatter _formatter = new XamlFormatter();
		#endregion Fields

		#region Properties

		/// <summary>
		///     Gibt an, ob der TextBlock markiert ist.
		/// </summary>
		public bool IsMarked
		{
			get => (bool)GetValue(IsMarkedProperty);
			set => SetValue(IsMarkedProperty, value);
		}

		/// <summary>
		///     Gibt an, ob der TextBlock ausgewählt ist.
		/// </summary>
		public bool IsSelected
		{
			get => (bool)GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}

		/// <summary>
		///     Gibt an, ob die Ausgabe des Textes verzögert werden soll.
		/// </summary>
		public bool ShouldDeferSingle
		{
			get => (bool)GetValue(ShouldDeferSingleProperty);
			set => SetValue(ShouldDeferSingleProperty, value);
		}

		/// <summary>
		///     Gibt an, ob die Ausgabe von Blocks des Textes verzögert werden soll.
		/// </summary>
		public bool ShouldDeferBlocks
		{
			get => (bool)GetValue(ShouldDeferBlocksProperty);
			set => SetValue(ShouldDeferBlocksProperty, value);
		}

		/// <summary>
		/// While true, the tick leaves the control queued and re-arms the timer, so rendering is
		/// postponed rather than dropped.
		/// </summary>
		public bool SkipUpdate
		{
			get => (bool)GetValue(SkipUpdateProperty);
			set => SetValue(SkipUpdateProperty, value);
		}

		/// <summary>
		///     Gibt das im XAML erzeugte Inhalt an.
		/// </summary>
		public string Xaml
		{
			get => (string)GetValue(XamlProperty);
			set => SetValue(XamlProperty, value);
		}

		#endregion Properties

		#region Methods

		static void OnIsMarkedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var rtb = (RichTextBlock)sender;
			// The highlight state is marked OR selected. For example, marking an already selected
			// block gives true before and true after, so nothing is redrawn.
			rtb.UpdateXamlDeffered(rtb.Xaml, (bool)e.NewValue || rtb.IsSelected, (bool)e.OldValue || rtb.IsSelected, true);
		}

		static void OnIsSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var rtb = (RichTextBlock)sender;
			rtb.UpdateXamlDeffered(rtb.Xaml, (bool)e.NewValue || rtb.IsMarked, (bool)e.OldValue || rtb.IsMarked, true);
		}

		static void OnXamlChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var rtb = (RichTextBlock)sender;
			rtb.UpdateXamlDeffered((string)e.NewValue, rtb.IsSelected || rtb.IsMarked, rtb.IsSelected || rtb.IsMarked);
		}

		/// <summary>
		/// Disables the timer first, so it runs again only if a control is requeued. It then posts
		/// each queued render at Render priority on that control's dispatcher.
		/// </summary>
		static void UpdateDeffered_Tick(object sender, EventArgs e)
		{
			try
			{
				updateDeffered.IsEnabled = false;
				// Iterates over a snapshot, because the posted callbacks and new requests change
				// the dictionary concurrently.
				foreach (var rtb in updates.Keys.ToList())
				{
					rtb.Dispatcher.BeginInvoke(new Action(() =>
					{
						updates.TryRemove(rtb, out var _);
						if (!rtb.SkipUpdate)
							rtb.UpdateXaml(rtb.Xaml, rtb.IsSelected || rtb.IsMarked);
						else
						{
							updates.AddOrUpdate(rtb, 0, (r, i) => i + 1);
							updateDeffered.IsEnabled = true;
						}
					}
					), DispatcherPriority.Render);
				}
			}
			catch (Exception ex)
			{
				BDSUILog.Logger.LogError(ex, "Fehler beim verzögerten Aktualisieren der RichTextBlock.");
			}
		}

		void UpdateXamlDeffered(string xaml, bool selected, bool selectedBefore, bool selectedUpdated = false)
		{
			bool shouldDefer = ShouldDeferSingle;
			// Block deferral takes precedence over single deferral when both are set.
			if (ShouldDeferBlocks)
			{
				if (!string.IsNullOrEmpty(xaml))
				{
					var willUpdate = true;
					if (!selectedUpdated)
					{
						// Shows a placeholder until the deferred render replaces it.
						// Selection-only changes keep the current text instead.
						Text = "...";
					}
					else if (selected == selectedBefore)
					{
						willUpdate = false;
					}
					if (willUpdate)
					{
						updates.AddOrUpdate(this, 0, (rtb, i) => i + 1);
						updateDeffered.IsEnabled = true;
					}
				}
				else
					Inlines.Clear();
			}
			else if (shouldDefer)
			{
				if (!string.IsNullOrEmpty(xaml))
				{
					var willUpdate = true;
					if (!selectedUpdated)
					{
						Text = "...";
					}
					else if (selected == selectedBefore)
					{
						willUpdate = false;
					}
					else
						willUpdate = !UpdateSelection(selected);
					if (willUpdate)
					{
						// While a tick is pending, the request simply joins that batch.
						if (updateDeffered.IsEnabled)
						{
							updates.AddOrUpdate(this, 0, (rtb, i) => i + 1);
							updateDeffered.IsEnabled = true;
						}
						else
						{
							// Example: the 11th request while 10 single callbacks are still
							// waiting moves all 10 plus itself into the timer queue. The callbacks
							// already posted for those 10 then find no entry and do nothing.
							if (pendingUpdates.Count >= BLOCK_UPDATE_JOIN_COUNT)
							{
								foreach (var update in pendingUpdates)
								{
									if (pendingUpdates.TryRemove(update.Key, out var _))
										updates.AddOrUpdate(update.Key, 0, (rtb, i) => i + 1);
								}
								updates.AddOrUpdate(this, 0, (rtb, i) => i + 1);
								updateDeffered.IsEnabled = true;
							}
							else
							{
								var invoke = true;
								// If the control is already pending, only its XAML is replaced and
								// no second callback is posted.
								pendingUpdates.AddOrUpdate(this, Xaml, (rtb, val) => { invoke = false; return Xaml; });
								if (invoke)
									Dispatcher.BeginInvoke(new Action(() =>
										{
											// Renders with the selection state current at run
											// time, not the state at request time.
											if (pendingUpdates.TryRemove(this, out var pendingXaml))
												UpdateXaml(pendingXaml, IsSelected || IsMarked);
										}
									), DispatcherPriority.Normal);
							}
						}
					}
				}
				else
					Inlines.Clear();
			}
			else
			{
				var willUpdate = true;
				// Without deferral, anything other than a selection change renders immediately.
				if (!selectedUpdated)
					willUpdate = true;
				else if (selected == selectedBefore)
					willUpdate = false;
				else
					willUpdate = !UpdateSelection(selected);
				if (willUpdate)
					UpdateXaml(xaml, selected);
			}
		}
		/// <summary>
		/// Parses the XAML into a temporary FlowDocument and moves the inlines of its first block
		/// into this control. If the first block is not a Paragraph, the control ends up empty.
		/// </summary>
		protected virtual void UpdateXaml(string xaml, bool selected)
		{
			if (!string.IsNullOrEmpty(xaml))
			{
				var document = new FlowDocument();
				_formatter.SetText(document, xaml);
				var inlines = new List<Inline>();
				var firstBlock = document.Blocks.FirstBlock;
				if (firstBlock is Paragraph)
				{
					var paragraph = firstBlock as Paragraph;
					if (paragraph.Inlines != null)
					{
						// Snapshots the paragraph's inlines before they are moved into this
						// TextBlock. When selected, only Run elements are turned white; other
						// inline types keep their brushes.
						inlines.AddRange(paragraph.Inlines.ToList());
						if (selected)
						{
							foreach (var il in inlines)
							{
								if (il is Run)
									(il as Run).Foreground = Brushes.White;
							}
						}
					}
				}

				// Replaces the whole content, so the previous inlines are discarded.
				Inlines.Clear();
				Inlines.AddRange(inlines);
			}
			else
				Inlines.Clear();
		}
		
		/// <summary>
		/// Returns true only when the selection was applied in place. False tells the caller that a
		/// full render is needed.
		/// </summary>
		protected virtual bool UpdateSelection(bool toSelected)
		{
			if (toSelected)
			{
				foreach (var il in Inlines)
				{
					if (il is Run)
						(il as Run).Foreground = Brushes.White;
				}
				return true;
			}
			return false;
		}
		#endregion Methods
	}
}
