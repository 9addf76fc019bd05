/*
 * Drives the keyboard-triggered input classes with simulated key presses and counts the events
 * they raise. KeyboardTest holds the shared helpers: Press records every key it pushes down so
 * Dispose can let go of them after the test, even one that failed while a key was held.
 * AssertOncePerPress runs one fixed sequence of taps, holds, enables and disables against a
 * counter. Most test classes here build one input with a log callback, hook a counter to its event
 * and hand Enable, Disable, the key and the counter to that sequence. Some then add checks for a
 * second key or a modifier.
 */
using SultansGameAccessibility.Input;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

namespace SultansGameAccessibility.Tests;

/// <summary>
/// Plays the user at the stand-in keyboard: presses and releases keys, and lets go of every key it
/// pressed when the test ends.
/// </summary>
public abstract class KeyboardTest : IDisposable
{
    /// <summary>
    /// Entries are added on every Press, duplicates included, and never removed on Release, so
    /// Dispose also releases keys the test already let go.
    /// </summary>
    private readonly List<ButtonControl> _pressed = new();

    /// <summary>
    /// Read on every access, so the helpers always act on whatever keyboard is current when they
    /// run.
    /// </summary>
    protected static Keyboard Keys => Keyboard.current;

    protected void Press(params ButtonControl[] keys)
    {
        foreach (ButtonControl key in keys)
        {
            key.Press();
            _pressed.Add(key);
        }
    }

    /// <summary>
    /// Static because it touches no recorded state; a released key stays in the list that Dispose
    /// walks.
    /// </summary>
    protected static void Release(params ButtonControl[] keys)
    {
        foreach (ButtonControl key in keys) key.Release();
    }

    /// <summary>
    /// A complete press and release, for steps that need one whole keystroke rather than a hold.
    /// </summary>
    protected void Tap(ButtonControl key)
    {
        Press(key);
        Release(key);
    }

    /// <summary>
    /// The shape every single-event input shares: nothing while disabled, one event per press while
    /// enabled, and none from a key that is merely still held (when enabling, or across a re-enable).
    /// </summary>
    protected void AssertOncePerPress(Action enable, Action disable, ButtonControl key, Func<int> count)
    {
        // The input must arrive freshly built and still disabled. Step one: a full tap while
        // disabled must leave the count at 0.
        Tap(key);
        Assert.Equal(0, count());

        // Step two: the key goes down before Enable, so a key already held when the input is
        // enabled must not count, even when it is released.
        Press(key);
        enable();
        Release(key);
        Assert.Equal(0, count());

        // Step three: a fresh press counts at once, so the count is 1 before Release. Disabling
        // and re-enabling while the key is still held must not count it a second time.
        Press(key);
        Assert.Equal(1, count());
        disable();
        enable();
        Release(key);
        Assert.Equal(1, count());

        // Step four: another full tap takes the count from 1 to 2.
        Tap(key);
        Assert.Equal(2, count());

        // Step five ends with the input disabled, so a tap is ignored again; callers that test
        // more must call Enable first.
        disable();
        Tap(key);
        Assert.Equal(2, count());
    }

    /// <summary>
    /// xUnit calls Dispose after each test because the class is IDisposable, so keys left down
    /// cannot leak into the next test.
    /// </summary>
    public void Dispose()
    {
        foreach (ButtonControl key in _pressed) key.Release();
    }
}

public sealed class PanelHelpInputTests : KeyboardTest
{
    [Fact]
    public void F1RaisesHelpOncePerPressWhileEnabled()
    {
        // The log callback discards messages; the using statement disposes the input when the test
        // ends.
        using var input = new PanelHelpInput(_ => { });
        int count = 0;
        input.HelpRequested += () => count++;
        AssertOncePerPress(input.Enable, input.Disable, Keys.f1Key, () => count);
    }
}

public sealed class PointShopViewInputTests : KeyboardTest
{
    [Fact]
    public void F2RaisesViewOncePerPressWhileEnabled()
    {
        using var input = new PointShopViewInput(_ => { });
        int count = 0;
        input.ViewRequested += () => count++;
        AssertOncePerPress(input.Enable, input.Disable, Keys.f2Key, () => count);
    }
}

public sealed class RitePanelViewInputTests : KeyboardTest
{
    [Fact]
    public void XRaisesViewOncePerPressWhileEnabled()
    {
        using var input = new RitePanelViewInput(_ => { });
        int count = 0;
        input.ViewRequested += () => count++;
        AssertOncePerPress(input.Enable, input.Disable, Keys.xKey, () => count);
    }
}

public sealed class SudanBreakerSubmitInputTests : KeyboardTest
{
    [Fact]
    public void EitherEnterRaisesSubmitOncePerPressWhileEnabled()
    {
        using var input = new SudanBreakerSubmitInput(_ => { });
        int count = 0;
        input.SubmitRequested += () => count++;
        // The helper leaves the count at 2 and the input disabled, so it is enabled again before
        // the numpad key is tried.
        AssertOncePerPress(input.Enable, input.Disable, Keys.enterKey, () => count);

        input.Enable();
        // The numpad Enter alone raises one more event, taking the count from 2 to 3.
        Tap(Keys.numpadEnterKey);
        Assert.Equal(3, count);

        // The second Enter key pressed while the first is held is the same hold.
        Press(Keys.enterKey, Keys.numpadEnterKey);
        Release(Keys.enterKey);
        Release(Keys.numpadEnterKey);
        // Both Enter keys went down and came up in turn, yet only one event was added: from 3 to
        // 4.
        Assert.Equal(4, count);
    }
}

public sealed class SudanProgressNavigationInputTests : KeyboardTest
{
    [Fact]
    public void PageKeysBrowseOncePerPressWhileEnabled()
    {
        using var input = new SudanProgressNavigationInput(_ => { });
        var requests = new List<bool>();
        input.BrowseRequested += requests.Add;
        AssertOncePerPress(input.Enable, input.Disable, Keys.pageDownKey, () => requests.Count);
        // PageDown reports false, which the handler receives as its reverse flag.
        Assert.All(requests, reverse => Assert.False(reverse));

        // Re-enabled because the helper finished with Disable; PageUp then adds a true.
        input.Enable();
        Tap(Keys.pageUpKey);
        Assert.Equal(new[] { false, false, true }, requests);

        // Rolling from one key onto the other while it is still held pages nothing more.
        Press(Keys.pageDownKey, Keys.pageUpKey);
        Release(Keys.pageDownKey);
        Release(Keys.pageUpKey);
        // Only the first key of the roll, PageDown, adds an entry, so one false is appended.
        Assert.Equal(new[] { false, false, true, false }, requests);
    }

    [Fact]
    public void BothPageKeysHeldBrowseNothing()
    {
        var log = new List<string>();
        using var input = new SudanProgressNavigationInput(log.Add);
        var requests = new List<bool>();
        input.BrowseRequested += requests.Add;

        // Both keys are down before Enable. While PageDown stays held, releasing PageUp and
        // tapping it again still browses nothing.
        Press(Keys.pageUpKey, Keys.pageDownKey);
        input.Enable();
        Release(Keys.pageUpKey);
        Tap(Keys.pageUpKey);
        Assert.Empty(requests);

        // Once PageDown is up, a PageUp tap browses backwards, giving the single true.
        Release(Keys.pageDownKey);
        Tap(Keys.pageUpKey);
        Assert.Equal(new[] { true }, requests);
    }
}

public sealed class DiagnosticLoggingInputTests : KeyboardTest
{
    [Fact]
    public void CtrlF11TogglesOncePerPress()
    {
        using var input = new DiagnosticLoggingInput(_ => { });
        int count = 0;
        input.ToggleRequested += () => count++;
        // Enabled directly, since this input is not run through AssertOncePerPress.
        input.Enable();

        // With Ctrl held, a tap of F11 gives 1 and a second F11 press gives 2 at the moment of
        // pressing, not on release.
        Press(Keys.ctrlKey);
        Tap(Keys.f11Key);
        Assert.Equal(1, count);
        Press(Keys.f11Key);
        Assert.Equal(2, count);
        // Letting go of either key adds nothing, so the count stays at 2.
        Release(Keys.ctrlKey);
        Release(Keys.f11Key);
        Assert.Equal(2, count);
    }

    [Fact]
    public void F11AloneOrWithAltOrShiftDoesNotToggle()
    {
        using var input = new DiagnosticLoggingInput(_ => { });
        int count = 0;
        input.ToggleRequested += () => count++;
        input.Enable();

        // F11 with no modifier must not toggle; the loop then tries Ctrl+Alt+F11 and
        // Ctrl+Shift+F11, and the extra modifier must block the toggle too.
        Tap(Keys.f11Key);
        foreach (ButtonControl extra in new[] { Keys.altKey, Keys.shiftKey })
        {
            Press(Keys.ctrlKey, extra);
            Tap(Keys.f11Key);
            Release(Keys.ctrlKey, extra);
        }
        // F11 first, Ctrl added while it is held: the press was already used up.
        Press(Keys.f11Key, Keys.ctrlKey);
        Assert.Equal(0, count);
    }
}
