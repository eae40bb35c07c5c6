using BlockOverlay.Models;
using BlockOverlay.Models.Enums;
using BlockOverlay.Renderers;
using BlockOverlay.Util;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace BlockOverlay.Gui;

/// <summary>
/// The HUD element that when open, shows a debug menu and labels/wireframes
/// for block searches, renders entity dots, etc
/// </summary>
class GuiBlockOverlay : HudElement  {
  /// <summary>
  /// Entity dots draw in the ortho stage. The wireframe renderer is registered in both this stage
  /// and after final composition.
  /// </summary>
  private readonly EnumRenderStage _dotRenderStage = EnumRenderStage.Ortho;
  private readonly EnumRenderStage _wireframeRenderStage = EnumRenderStage.AfterFinalComposition;
  private readonly string _composerKey = "gui_blockoverlay";
  private readonly BlockOverlaySystem _modSystem;
  private readonly Models.Config.ModConfig _config;
  private IEnumerable<PositionGroup> _targetsToRender;
  private GuiElementDynamicText _debugText;
  /// <summary>
  /// In milliseconds, so the header refreshes five times a second while a scan runs.
  /// </summary>
  private const int DebugRefreshDelay = 200;
  private long? _debugTickListener;
  private long _scanTickListener;
  private readonly IRenderAPI _rapi;
  // Variables used only for displaying info
  private ScanStep _scanStep;
  private long _progressTotal;
  private long _progressCurrent;
  private string _scanError;
  private DateTime _lastScan = DateTime.MinValue;
  private CancellationTokenSource _scanCancellationTokenSource;
  private WireframeRenderer _wireframeRenderer;
  private bool _wireframeRendererRegistered;
  /// <summary>
  /// Keyed by EntityId so that each rescan can keep, add or drop one dot renderer per entity.
  /// </summary>
  private readonly Dictionary<long, IRenderer> _entityDotRenderers;

  public override string ToggleKeyCombinationCode => "blocksoverlay";
  public override double DrawOrder => -0.1;
  public override float ZSize => 0.00001F;
  public override bool UnregisterOnClose => true;

  /// <summary>
  /// Creates a new instance of the BlockOverlay GUI
  /// </summary>
  /// <param name="capi">The API for the client</param>
  /// <param name="modSystem">The mod system that this belongs to</param>
  public GuiBlockOverlay(ICoreClientAPI capi, BlockOverlaySystem modSystem) : base(capi) {
    _modSystem = modSystem;
    _config = modSystem.Config;

    _targetsToRender = new List<PositionGroup>();
    _rapi = capi.Render;
    _entityDotRenderers = [];
  }

  /// <summary>
  /// Resizes the debug header to always have it in the top left
  /// </summary>
  private void ComposeGuis() {
    var dialogBounds = ElementStdBounds.AutosizedMainDialog;
    var secondaryScreenBounds = ElementBounds.Fixed(EnumDialogArea.LeftTop, 0, 0, _rapi.FrameWidth, _rapi.FrameHeight);
    var debugTextBounds = secondaryScreenBounds
      .CopyOnlySize()
      .WithFixedOffset(_config.DebugOverlayPosition.X, _config.DebugOverlayPosition.Y)
      .WithFixedSize(_rapi.FrameWidth - _config.DebugOverlayPosition.X, _rapi.FrameHeight - _config.DebugOverlayPosition.Y);

    // Clearing first lets a reopened overlay replace its old composer rather than add another.
    ClearComposers();

    SingleComposer = capi.Gui
      .CreateCompo(_composerKey, dialogBounds)
      .BeginChildElements(secondaryScreenBounds)
      .AddDynamicText(string.Empty, CairoFont.WhiteDetailText().WithFont("Consolas"), debugTextBounds, "debugtext")
      .EndChildElements()
      .Compose();

    _debugText = SingleComposer.GetDynamicText("debugtext");
  }

  /// <summary>
  /// Generates a progress bar
  /// </summary>
  /// <example>[=======        ]</example>
  private static string MakeAsciiProgressBar(double current, double total) {
    const int BAR_WIDTH = 15;
    var percent = current / total;
    // Ceiling shows at least one bar for any progress, and Min caps it at 15. For example, 3 of 10
    // gives 4.5, which rounds up to 5 bars and 10 spaces. Callers pass only a positive total.
    var barsNeeded = Math.Min(BAR_WIDTH, (int)Math.Ceiling(percent * BAR_WIDTH));
    return "[" + new string('=', barsNeeded) + new string(' ', BAR_WIDTH - barsNeeded) + "]";
  }

  /// <summary>
  /// Renders the debug GUI text
  /// </summary>
  /// <param name="dt">The amount of unknown time between frames</param>
  private void DrawDebug(float dt) {
    var stringBuilder = new StringBuilder();

    // A scan error replaces the whole header until the next scan clears it.
    if (!string.IsNullOrEmpty(_scanError)) {
      var errorText = LangUtils.Get("label-scan-error", _scanError);
      stringBuilder.AppendLine(errorText);
    } else {
      if (_config.ShouldShowDebugText) {
        var foundText = LangUtils.Get("label-groups-found", _targetsToRender.Count());
        stringBuilder.AppendLine(foundText);
      }

      // A total of zero means the progress is indeterminate, so no bar is drawn.
      if (_progressTotal > 0) {
        var progressBar = MakeAsciiProgressBar(_progressCurrent, _progressTotal);
        var progressText = $"{_progressCurrent:N0} / {_progressTotal:N0}";
        var percentText = $"{((double)_progressCurrent / _progressTotal):P0}";

        if (_scanStep == ScanStep.ScanChunks) {
          var text = LangUtils.Get("label-scanstep-scanning-chunks", progressBar, progressText, percentText);
          stringBuilder.AppendLine(text);
        }

        if (_scanStep == ScanStep.BuildGroups) {
          var text = LangUtils.Get("label-scanstep-building-groups", progressBar, progressText, percentText);
          stringBuilder.AppendLine(text);
        } else if (_scanStep == ScanStep.GenerateMesh) {
          var text = LangUtils.Get("label-scanstep-generate-mesh", progressBar, progressText, percentText);
          stringBuilder.AppendLine(text);
        }
      }

      if (_config.ShouldShowDebugText) {
        var searchedForText = LangUtils.Get("label-searching-for-things", _modSystem.SearchGroups.Count,
                                            LangUtils.Get(_modSystem.SearchGroups.Count == 1 ? "label-thing" : "label-things"));
        stringBuilder.AppendLine(searchedForText);

        // List search queries
        foreach (var searchGroup in _modSystem.SearchGroups) {
          var codeCount = searchGroup.Codes.Count();
          // Only block searches with more than one code use the plural label.
          var text = searchGroup.SearchCategory == SearchCategory.Block && codeCount > 1
            ? "• " + LangUtils.Get("label-search-result-multiple", searchGroup.Name, codeCount)
            : "• " + LangUtils.Get("label-search-result-single", searchGroup.Name);
          stringBuilder.AppendLine(text);
        }
      }
    }

    // Null until ComposeGuis has run.
    _debugText?.SetNewText(stringBuilder.ToString());

    // Stop rendering the debug text every refresh cycle if we are done scanning
    if (_scanStep == ScanStep.Idle && _debugTickListener is not null) {
      capi.Event.UnregisterGameTickListener(_debugTickListener.GetValueOrDefault());
    }
  }

  /// <summary>
  /// Runs when the GUI opens, which renders text and begins scanning
  /// the chunks
  /// </summary>
  public override void OnGuiOpened() {
    ComposeGuis();
    ScanChunks();
    // Polls at a tenth of ScanDelay, and CheckScan decides whether enough time has passed. With
    // 20000 this polls every 2000 ms.
    _scanTickListener = capi.Event.RegisterGameTickListener(_ => CheckScan(), _config.ScanDelay / 10);
    base.OnGuiOpened();
  }

  /// <summary>
  /// Checks to see if we should scan the chunks again
  /// </summary>
  private void CheckScan() {
    // _lastScan is set when a scan finishes, so the delay counts from the end of the previous
    // scan, not its start.
    if ((DateTime.UtcNow - _lastScan).TotalMilliseconds >= _config.ScanDelay) {
      ScanChunks();
    }
  }

  /// <summary>
  /// Scans the loaded chunks for matches and generates a mesh
  /// </summary>
  /// <remarks>
  /// This first does big data crunching to find out which things to render wireframes of,
  /// then it renders wireframes (which is the slower part of it), hence why it's broken into steps
  /// </remarks>
  public async Task ScanChunks() {
    // Only one scan can happen at once
    if (_scanStep != ScanStep.Idle) {
      return;
    }

    if (_scanCancellationTokenSource?.IsCancellationRequested ?? false) {
      _scanCancellationTokenSource.Cancel();
    }

    _scanStep = ScanStep.ScanChunks;
    _progressCurrent = 0;
    _progressTotal = 0; // Indeterminate progress

    // Drops the listener from an earlier scan so it does not keep running alongside the new one.
    if (_debugTickListener is not null) {
      capi.Event.UnregisterGameTickListener(_debugTickListener.GetValueOrDefault());
    }

    // Start rendering the debug text
    _debugTickListener = capi.Event.RegisterGameTickListener(DrawDebug, DebugRefreshDelay);

    // Scan on a seperate thread so that we don't lag
    _scanCancellationTokenSource = new CancellationTokenSource();
    try {
      // If the token is already cancelled, awaiting this throws TaskCanceledException, which the
      // handler below absorbs.
      await Task.Run(() => {
        _scanError = null;
        // The progress callbacks run on the worker thread, while DrawDebug reads these fields from
        // the game tick.
        var groups = _modSystem.ScanLoadedChunks((step) => _scanStep = step,
                                                 (count, total) => {
                                                   _progressCurrent = count;
                                                   _progressTotal = total;
                                                 },
                                                 _scanCancellationTokenSource.Token);

        // Returning here keeps the previous _targetsToRender and renderers.
        if (_scanCancellationTokenSource.IsCancellationRequested) {
          // Stop early, the caller doesn't want us
          return;
        }

        var entityGroups = _modSystem.ScanNearbyEntities();
        // An immutable snapshot, so DrawDebug can count it while a later scan builds the next one.
        _targetsToRender = groups.Concat(entityGroups).ToImmutableList();

        _scanStep = ScanStep.GenerateMesh;

        // Only create a new renderer if we need to. Closing the overlay sets the field to null, so
        // this scan keeps its own reference.
        var wireframeRenderer = _wireframeRenderer ??= new WireframeRenderer(capi);

        // This only queues registration on the main thread, while the wireframe update below
        // continues here on the worker thread.
        PopulateBlockRenderers(_targetsToRender);

        _progressCurrent = 0;
        // The mesh step counts only the groups from the chunk scan, and each one advances progress
        // through the callback.
        _progressTotal = groups.Count;
        wireframeRenderer.UpdatePositionGroups(groups, () => _progressCurrent++);
      }, _scanCancellationTokenSource.Token);
    } catch (TaskCanceledException) {
      // Expected
    } catch (Exception e) {
      // Only the message reaches the header, and the full exception goes to the log.
      _scanError = e.Message;
      capi.Logger.Error(e);
    } finally {
      // Resetting to Idle even after an error or cancellation lets CheckScan start the next scan.
      _scanStep = ScanStep.Idle;
      _lastScan = DateTime.UtcNow;
      _progressTotal = 0;
      _progressCurrent = 0;
    }
  }

  private void PopulateBlockRenderers(IEnumerable<PositionGroup> groups) {
    // Renderers are registered and unregistered on the main thread, where closing the overlay
    // cancels the scan, so a closed overlay registers nothing.
    var token = _scanCancellationTokenSource.Token;
    capi.Event.EnqueueMainThreadTask(() => {
      if (token.IsCancellationRequested) {
        return;
      }

      var entityGroups = groups.Where(g => g.SearchCategory == SearchCategory.Entity);

      // Remove any old renderers
      var runningEntityIds = new HashSet<long>(entityGroups.Select(g => g.Entity.EntityId));
      foreach (var (entityId, renderer) in _entityDotRenderers) {
        if (!runningEntityIds.Contains(entityId)) {
          _entityDotRenderers.Remove(entityId);
          capi.Event.UnregisterRenderer(renderer, _dotRenderStage);
          renderer.Dispose();
        }
      }

      // Create a renderer for all unmatched entities
      foreach (var entityGroup in entityGroups) {
        var entityId = entityGroup.Entity.EntityId;
        // An entity that is already tracked keeps the renderer built from the group it first
        // appeared in.
        if (!_entityDotRenderers.ContainsKey(entityId)) {
          var renderer = new EntityDotRenderer(capi, entityGroup);
          _entityDotRenderers.Add(entityId, renderer);
          capi.Event.RegisterRenderer(renderer, _dotRenderStage);
        }
      }

      // Register our wireframe renderer if it hasn't been registered yet
      if (!_wireframeRendererRegistered) {
        // The flag stops the same renderer from being registered twice across scans.
        _wireframeRendererRegistered = true;
        capi.Event.RegisterRenderer(_wireframeRenderer, _wireframeRenderStage);
        capi.Event.RegisterRenderer(_wireframeRenderer, _dotRenderStage);
      }
    }, "update-renderers");
  }

  /// <summary>
  /// Everything runs on the main thread, where the renderers were registered.
  /// </summary>
  private void RemoveAllDotRenderers() {
    // We have to remove all of the renderers, otherwise, they will stay
    // if they're not still in scope. The field is set to null now, so that the next scan builds a
    // fresh renderer even before this task runs.
    var wireframeRenderer = _wireframeRenderer;
    _wireframeRenderer = null;
    capi.Event.EnqueueMainThreadTask(() => {
      foreach (var (_, renderer) in _entityDotRenderers) {
        capi.Event.UnregisterRenderer(renderer, _dotRenderStage);
        renderer.Dispose();
      }
      _entityDotRenderers.Clear();

      capi.Event.UnregisterRenderer(wireframeRenderer, _wireframeRenderStage);
      capi.Event.UnregisterRenderer(wireframeRenderer, _dotRenderStage);
      _wireframeRendererRegistered = false;

      wireframeRenderer?.Dispose();
    }, "unregister-renderers");
  }

  /// <summary>
  /// Unregisters all tick listeners when the menu is closed
  /// </summary>
  public override void OnGuiClosed() {
    capi.Event.UnregisterGameTickListener(_scanTickListener);
    if (_debugTickListener is not null) {
      capi.Event.UnregisterGameTickListener(_debugTickListener.GetValueOrDefault());
    }
    RemoveAllDotRenderers();

    // A running scan stops at its next cancellation check instead of going on to replace the
    // renderers just removed.
    _scanCancellationTokenSource?.Cancel();
    base.OnGuiClosed();
  }

  public override bool OnEscapePressed() {
    return false;
  }

  /// <summary>
  /// The overlay never takes focus, keyboard or mouse input, so play continues while it is open.
  /// </summary>
  public override bool Focusable => false;

  public override void Focus() {

  }

  public override bool ShouldReceiveKeyboardEvents() {
    return false;
  }

  protected override void OnFocusChanged(bool on) {
  }

  public override void OnMouseDown(MouseEvent args) {

  }

  public override bool ShouldReceiveMouseEvents() {
    return false;
  }

  public override void Dispose() {
    RemoveAllDotRenderers();
    _scanCancellationTokenSource?.Dispose();
    base.Dispose();
  }
}
