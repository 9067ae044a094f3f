/*
 * Parses command-line style arguments against prototypes registered with Add, which stores them in
 * order. Parse walks the arguments once. Split strips the prefix and cuts off any value, Find
 * matches the name to a prototype, and the prototype's last character decides how its action is
 * called. A required value with no separator is carried in the pending variable and given to the
 * next argument. Anything not taken goes to the "<>" action if one was added, else into the
 * returned list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenvitor.Infrastructure.Options
{
    /// <summary>
    /// Parses arguments or lines against options given as prototypes:
    /// "name" (a flag), "name=" (a value is required: "-name=v", "-name:v" or "-name v"),
    /// "name:" (an optional value: "-name=v" or "-name:v"), and "&lt;&gt;", which receives every
    /// argument no option takes. Options are written after "-", "--" or "/" unless noPrefix is set;
    /// names match case-insensitively when ignoreCase is set.
    /// </summary>
    public class OptionSet : IEnumerable<KeyValuePair<string, Action<string>>>
    {
        /// <summary>
        /// A prototype equal to this is never matched by name; Find skips it and Parse uses it only
        /// as the catch-all.
        /// </summary>
        private const string DefaultPrototype = "<>";

        private readonly bool _ignoreCase;
        private readonly bool _noPrefix;
        /// <summary>
        /// Kept in insertion order: when two prototypes share a name, Find returns the first one
        /// added.
        /// </summary>
        private readonly List<KeyValuePair<string, Action<string>>> _prototypes = new List<KeyValuePair<string, Action<string>>>();

        public OptionSet()
            : this(false, false)
        {
        }

        public OptionSet(bool ignoreCase, bool noPrefix)
        {
            _ignoreCase = ignoreCase;
            _noPrefix = noPrefix;
        }

        public void Add(string prototype, Action<string> action)
        {
            // An empty prototype is refused with ArgumentNullException too, not only a null one.
            if (string.IsNullOrEmpty(prototype))
            {
                throw new ArgumentNullException("prototype");
            }
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            _prototypes.Add(new KeyValuePair<string, Action<string>>(prototype, action));
        }

        /// <summary>
        /// Runs the actions of the options found in the arguments, in order, and returns the arguments no
        /// option took (none when a "&lt;&gt;" action is given).
        /// </summary>
        public List<string> Parse(IEnumerable<string> arguments)
        {
            var unprocessed = new List<string>();
            // Only the first "<>" prototype is used; any later ones are never called.
            var defaultAction = _prototypes.Where(p => p.Key == DefaultPrototype).Select(p => p.Value).FirstOrDefault();
            // Set when a "name=" option had no inline value; the next argument, whatever it looks
            // like, becomes that value. If the arguments end first, that option's action is never
            // run.
            Action<string> pending = null;
            foreach (var argument in arguments ?? new string[0])
            {
                if (pending != null)
                {
                    // Taken verbatim: with "-out -x", the action of "out=" receives "-x" and -x is
                    // not parsed as an option.
                    pending(argument);
                    pending = null;
                    continue;
                }
                string name, value;
                char separator;
                if (Split(argument, out name, out separator, out value))
                {
                    var option = Find(name);
                    if (option != null)
                    {
                        // The last character of the prototype picks the kind: '=' required value,
                        // ':' optional value, anything else a flag.
                        var type = option.Value.Key[option.Value.Key.Length - 1];
                        if (type == '=')
                        {
                            if (separator != '\0')
                            {
                                option.Value.Value(value);
                            }
                            else
                            {
                                pending = option.Value.Value;
                            }
                        }
                        else if (type == ':')
                        {
                            // An optional value must be inline; with "-name v" the action gets
                            // null and v is handled as a separate argument.
                            option.Value.Value(separator != '\0' ? value : null);
                        }
                        else if (separator == '\0')
                        {
                            // The flag's action receives the name as typed, so with ignoreCase
                            // "-VERBOSE" passes "VERBOSE".
                            option.Value.Value(name);
                        }
                        else
                        {
                            // A flag given with a value, such as "-verbose=1", is not taken and
                            // goes to the unprocessed path whole.
                            Unprocessed(argument, defaultAction, unprocessed);
                        }
                        continue;
                    }
                }
                // Reached for arguments without a prefix, with an empty name, or whose name
                // matches no prototype; a path such as "/tmp/x" is tried as option "tmp/x" first.
                Unprocessed(argument, defaultAction, unprocessed);
            }
            return unprocessed;
        }

        private static void Unprocessed(string argument, Action<string> defaultAction, List<string> unprocessed)
        {
            if (defaultAction != null)
            {
                defaultAction(argument);
            }
            else
            {
                unprocessed.Add(argument);
            }
        }

        /// <summary>
        /// Splits "-name=value" into name, separator ('=' or ':', '\0' when there is none) and value.
        /// </summary>
        private bool Split(string argument, out string name, out char separator, out string value)
        {
            name = value = null;
            separator = '\0';
            if (string.IsNullOrEmpty(argument))
            {
                return false;
            }
            var text = argument;
            // Tested before the single dash, or "--name" would leave "-name" as the name.
            if (text.StartsWith("--", StringComparison.Ordinal))
            {
                text = text.Substring(2);
            }
            else if (text.StartsWith("-", StringComparison.Ordinal) || text.StartsWith("/", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }
            else if (!_noPrefix)
            {
                return false;
            }
            // The first '=' or ':' splits: "-a:b=c" gives name "a", separator ':' and value "b=c".
            var index = text.IndexOfAny(new[] { '=', ':' });
            if (index >= 0)
            {
                separator = text[index];
                value = text.Substring(index + 1);
                text = text.Substring(0, index);
            }
            name = text;
            // "-", "--" or "-=x" leave an empty name and count as no option.
            return name.Length > 0;
        }

        private KeyValuePair<string, Action<string>>? Find(string name)
        {
            var comparison = _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (var prototype in _prototypes)
            {
                if (prototype.Key == DefaultPrototype)
                {
                    continue;
                }
                // TrimEnd removes all trailing '=' and ':' characters, so "name=" and "name:" both
                // match "name".
                var key = prototype.Key.TrimEnd('=', ':');
                if (string.Equals(key, name, comparison))
                {
                    return prototype;
                }
            }
            return null;
        }

        /// <summary>
        /// Enumerates prototypes in insertion order; together with Add(string,
        /// Action&lt;string&gt;) this lets an OptionSet be filled with a collection initializer.
        /// </summary>
        public IEnumerator<KeyValuePair<string, Action<string>>> GetEnumerator()
        {
            return _prototypes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
