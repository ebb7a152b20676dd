/*
 * Tracks the keys being held and matches that set against the chords configured in
 * ChartWindows.HotKeysViewModel.HotKeys, then raises callbacks for the HotKeys action found.
 * OnKeyDown adds each new key and raises the pressed callbacks on a match. OnKeyUp matches the
 * held set again, raises the released callbacks and then clears the set. Matching compares sets,
 * so the order in which keys were pressed does not matter. Lock-free add and remove methods change
 * the three callback lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SyveFen.other;

/// <summary>
/// Класс для обработки комбинаций горячих клавиш
/// </summary>
public sealed class HotKeyHandler
{
    /// <summary>
    /// Словарь, хранящий комбинации горячих клавиш
    /// </summary>
    private Dictionary<string, HotKeys> _hotKeys;

    /// <summary>
    /// Raised from OnKeyDown with the matched action.
    /// </summary>
    private Action<HotKeys> _hotKeyPressed;

    /// <summary>
    /// Raised on every OnKeyUp, with HotKeys.None when nothing matched.
    /// </summary>
    private Action<HotKeys> _anyKeyReleased;

    /// <summary>
    /// Raised from OnKeyUp only when the held keys match a chord.
    /// </summary>
    private Action<HotKeys> _hotKeyReleased;

    /// <summary>
    /// Keys pressed since the last key release. It is emptied on every key up, so releasing any
    /// single key ends the chord.
    /// </summary>
    private List<Key> _keysPressed;

    /// <summary>
    /// The last key added. A repeated key-down for the same key, such as keyboard auto-repeat, is
    /// ignored until a key up resets this to None.
    /// </summary>
    private Key _currentKey;

    /// <summary>Chords are stored under the names of the actions (HotKeys) they start.</summary>
    public HotKeyHandler()
    {
        _keysPressed = new List<Key>();
        // Maps each HotKeys name to its value, so a configured chord's key string can be turned
        // back into the enum.
        _hotKeys = Enum.GetValues(typeof(HotKeys)).Cast<HotKeys>().ToDictionary(h => h.ToString());
    }

    /// <summary>
    /// Retries Delegate.Combine with Interlocked.CompareExchange until no other thread has replaced
    /// the list in between, so concurrent adds are not lost.
    /// </summary>
    public void AddHotKeyPressedHandler(Action<HotKeys> e)
    {
        Action<HotKeys> previous;
        Action<HotKeys> handler = this._hotKeyPressed;
        do
        {
            previous = handler;
            Action<HotKeys> updated = (Action<HotKeys>)Delegate.Combine(previous, e);
            handler = System.Threading.Interlocked.CompareExchange<Action<HotKeys>>(ref this._hotKeyPressed, updated, previous);
        } while (handler != previous);
    }

    /// <summary>
    /// Removing a handler that is not in the list leaves it unchanged. Removing the last one sets
    /// the field to null, which the ?.Invoke calls allow for.
    /// </summary>
    public void RemoveHotKeyPressedHandler(Action<HotKeys> e)
    {
        Action<HotKeys> previous;
        Action<HotKeys> handler = this._hotKeyPressed;
        do
        {
            previous = handler;
            Action<HotKeys> updated = (Action<HotKeys>)Delegate.Remove(previous, e);
            handler = System.Threading.Interlocked.CompareExchange<Action<HotKeys>>(ref this._hotKeyPressed, updated, previous);
        } while (handler != previous);
    }

    /// <summary>
    /// Same compare-and-swap loop as AddHotKeyPressedHandler, applied to the any-key-released list.
    /// </summary>
    public void AddAnyKeyReleasedHandler(Action<HotKeys> e)
    {
        Action<HotKeys> previous;
        Action<HotKeys> handler = this._anyKeyReleased;
        do
        {
            previous = handler;
            Action<HotKeys> updated = (Action<HotKeys>)Delegate.Combine(previous, e);
            handler = System.Threading.Interlocked.CompareExchange<Action<HotKeys>>(ref this._anyKeyReleased, updated, previous);
        } while (handler != previous);
    }

    public void RemoveAnyKeyReleasedHandler(Action<HotKeys> e)
    {
        Action<HotKeys> previous;
        Action<HotKeys> handler = this._anyKeyReleased;
        do
        {
            previous = handler;
            Action<HotKeys> updated = (Action<HotKeys>)Delegate.Remove(previous, e);
            handler = System.Threading.Interlocked.CompareExchange<Action<HotKeys>>(ref this._anyKeyReleased, updated, previous);
        } while (handler != previous);
    }

    /// <summary>
    /// Same compare-and-swap loop, applied to the hot-key-released list.
    /// </summary>
    public void AddHotKeyReleasedHandler(Action<HotKeys> e)
    {
        Action<HotKeys> previous;
        Action<HotKeys> handler = this._hotKeyReleased;
        do
        {
            previous = handler;
            Action<HotKeys> updated = (Action<HotKeys>)Delegate.Combine(previous, e);
            handler = System.Threading.Interlocked.CompareExchange<Action<HotKeys>>(ref this._hotKeyReleased, updated, previous);
        } while (handler != previous);
    }

    public void RemoveHotKeyReleasedHandler(Action<HotKeys> e)
    {
        Action<HotKeys> previous;
        Action<HotKeys> handler = this._hotKeyReleased;
        do
        {
            previous = handler;
            Action<HotKeys> updated = (Action<HotKeys>)Delegate.Remove(previous, e);
            handler = System.Threading.Interlocked.CompareExchange<Action<HotKeys>>(ref this._hotKeyReleased, updated, previous);
        } while (handler != previous);
    }

    /// <summary>
    /// выжатие клавиши
    /// </summary>
    public bool OnKeyDown(KeyEventArgs e)
    {
        Key k = e.Key;

        if (_currentKey == k) return false;

        _keysPressed.Add(k);

        // Matching runs on every new key, so a chord fires as soon as its last key goes down, for
        // example Ctrl and then S.
        HotKeys id = find_matching_comb();
        if (id != HotKeys.None)
        {
            _hotKeyPressed?.Invoke(id);
        }

        _currentKey = k;

        // Returns whether a chord matched.
        return id != HotKeys.None;
    }

    /// <summary>
    /// отжатие клавиши
    /// </summary>
    public bool OnKeyUp(KeyEventArgs e)
    {
        _currentKey = Key.None;

        // обработка комбинаций
        HotKeys cm = find_matching_comb();
        // The match is evaluated before the list is reset, so the released callbacks get the chord
        // that was held.
        if (cm != HotKeys.None)
        {
            _hotKeyReleased?.Invoke(cm);
        }

        _anyKeyReleased?.Invoke(cm);

        // сброс списка нажатых клавиш
        _keysPressed = new List<Key>();
        // Returns whether the released set matched a chord.
        return cm != HotKeys.None;
    }

    /// <summary>
    /// Поиск совпадающей комбинации
    /// </summary>
    private HotKeys find_matching_comb()
    {
        // если не одной из обрабатываемых клавиш не было нажато
        if (_keysPressed.Count == 0) return HotKeys.None;

        // A chord matches when it has exactly as many keys as are held and contains every held
        // key. Left and Right Ctrl count as the same key, as do Left and Right Shift, so a held
        // RightCtrl+S matches a chord of LeftCtrl+S.
        foreach (var kvp in ChartWindows.HotKeysViewModel.HotKeys)
        {
            KeyChord chord = kvp.Value;

            // The count test first rejects chords of any other size, so superset chords cannot
            // match.
            if (chord.Keys.Count != _keysPressed.Count) continue;

            bool matches = true;

            foreach (var key in _keysPressed)
            {
                if (!chord.Keys.Contains(key))
                {
                    if (key == Key.RightCtrl)
                    {
                        if (chord.Keys.Contains(Key.LeftCtrl))
                        {
                            continue;
                        }
                        matches = false;
                        break;
                    }

                    if (key == Key.LeftCtrl)
                    {
                        if (chord.Keys.Contains(Key.RightCtrl))
                        {
                            continue;
                        }
                        matches = false;
                        break;
                    }

                    if (key == Key.LeftShift)
                    {
                        if (chord.Keys.Contains(Key.RightShift))
                        {
                            continue;
                        }
                        matches = false;
                        break;
                    }

                    if (key == Key.RightShift)
                    {
                        if (chord.Keys.Contains(Key.LeftShift))
                        {
                            continue;
                        }
                        matches = false;
                        break;
                    }

                    matches = false;
                    break;
                }
            }

            // The first matching chord whose name is a HotKeys value wins. A match under an
            // unknown name is passed over, and the search goes on.
            if (matches && _hotKeys.ContainsKey(kvp.Key)) return _hotKeys[kvp.Key];
        }

        // None is also returned when no keys are held.
        return HotKeys.None;
    }
}
