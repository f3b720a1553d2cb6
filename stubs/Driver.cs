// Stand-in for the lighting driver on the wire: its memory banks, its answers to DALI queries, the command
// entries it was sent and its line switch properties, loaded from and saved to a small text file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface.FeatureProperties;
using NetworkLayout;

namespace DriverStandIn
{
    /// <summary>
    /// A driver. Its file holds one item a line ('#' starts a comment):
    ///   version N             the driver's line switch feature version
    ///   script ID             the script that the host uses for it (FeatureScript.ScriptId_...)
    ///   bank N ADDRESS B...   bytes of memory bank N from ADDRESS; a bank is locked until unlocked
    ///   query COMMAND ANSWER  its answer to a DALI query; it doesn't answer the commands not listed
    ///   entry N COMMAND B...  a command entry that it was sent
    ///   NAME VALUE            a line switch property, e.g. LineSwitchHasEnabled true
    /// </summary>
    public sealed class Driver : ICommunicationManager, IPropertiesLineSwitch
    {
        private readonly SortedDictionary<ushort, byte[]> _banks = new SortedDictionary<ushort, byte[]>();
        private readonly HashSet<ushort> _unlocked = new HashSet<ushort>();
        private readonly SortedDictionary<byte, byte> _answers = new SortedDictionary<byte, byte>();
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public int FeatureVersion { get; private set; } = 1;

        public string ScriptId { get; private set; }

        public List<(ushort Entry, byte Command, byte[] Data)> CommandEntries { get; } = new List<(ushort, byte, byte[])>();

        public bool? LineSwitchHasEnabled => Flag(nameof(LineSwitchHasEnabled));

        public int? LineSwitchNote1HighVoltageMaxValue =>
            _properties.TryGetValue(nameof(LineSwitchNote1HighVoltageMaxValue), out var value) ? int.Parse(value) : null;

        public bool? LineSwitchShowNote2 => Flag(nameof(LineSwitchShowNote2));

        public bool? LineSwitchShowFadeOptions => Flag(nameof(LineSwitchShowFadeOptions));

        public bool? LineSwitchHasLevelTwo => Flag(nameof(LineSwitchHasLevelTwo));

        public static Driver Parse(string text)
        {
            var driver = new Driver();
            foreach (var line in text.Split('\n'))
            {
                var words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                switch (words[0])
                {
                    case "version":
                        driver.FeatureVersion = int.Parse(words[1]);
                        break;
                    case "script":
                        driver.ScriptId = words[1];
                        break;
                    case "bank":
                        ushort number = ushort.Parse(words[1]);
                        if (!driver._banks.TryGetValue(number, out var bank))
                        {
                            driver._banks[number] = bank = new byte[256];
                        }
                        Bytes(words, 3).CopyTo(bank, int.Parse(words[2]));
                        break;
                    case "query":
                        driver._answers[byte.Parse(words[1])] = byte.Parse(words[2]);
                        break;
                    case "entry":
                        driver.CommandEntries.Add((ushort.Parse(words[1]), byte.Parse(words[2]), Bytes(words, 3)));
                        break;
                    default:
                        driver._properties[words[0]] = words[1];
                        break;
                }
            }
            return driver;
        }

        /// <summary>
        /// The driver's file: each bank from its first to its last byte that isn't zero.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine($"version {FeatureVersion}").AppendLine($"script {ScriptId}");
            foreach (var property in _properties)
            {
                text.AppendLine($"{property.Key} {property.Value}");
            }
            foreach (var bank in _banks)
            {
                int first = Array.FindIndex(bank.Value, b => b != 0), last = Array.FindLastIndex(bank.Value, b => b != 0);
                text.AppendLine($"bank {bank.Key} {Math.Max(first, 0)} {string.Join(" ", bank.Value.Skip(first).Take(last - first + 1))}".TrimEnd());
            }
            foreach (var answer in _answers)
            {
                text.AppendLine($"query {answer.Key} {answer.Value}");
            }
            foreach (var entry in CommandEntries)
            {
                text.AppendLine($"entry {entry.Entry} {entry.Command} {string.Join(" ", entry.Data)}");
            }
            return text.ToString();
        }

        public CommunicationMessage ReadMemoryBank(NetworkNode node, ushort bank, byte address, byte length)
        {
            if (!_banks.TryGetValue(bank, out var memory))
            {
                return new CommunicationMessage { Addr = address, Result = Result.Failed };
            }
            return new CommunicationMessage { Addr = address, Data = memory.Skip(address).Take(length).ToArray() };
        }

        public CommunicationMessage WriteMemoryBank(NetworkNode node, ushort bank, byte address, byte[] data)
        {
            if (!_unlocked.Contains(bank))
            {
                return new CommunicationMessage { Addr = address, Result = Result.Failed };
            }
            data.CopyTo(_banks[bank], address);
            return new CommunicationMessage { Addr = address };
        }

        public CommunicationMessage SetMemoryBankLock(NetworkNode node, ushort bank, bool locked)
        {
            if (!_banks.ContainsKey(bank))
            {
                return new CommunicationMessage { Result = Result.Failed };
            }
            if (locked)
            {
                _unlocked.Remove(bank);
            }
            else
            {
                _unlocked.Add(bank);
            }
            return new CommunicationMessage();
        }

        public CommunicationMessage WriteCommandEntry(NetworkNode node, ushort entry, byte command, byte[] data)
        {
            CommandEntries.Add((entry, command, data));
            return new CommunicationMessage();
        }

        public CommunicationMessage SendDaliCommand(NetworkNode node, byte command)
        {
            if (!_answers.TryGetValue(command, out var answer))
            {
                return new CommunicationMessage { Addr = command, Result = Result.Failed, Type = MessageType.Response };
            }
            return new CommunicationMessage { Addr = command, Data = new[] { answer }, Type = MessageType.Response };
        }

        private bool? Flag(string name)
        {
            return _properties.TryGetValue(name, out var value) ? bool.Parse(value) : null;
        }

        private static byte[] Bytes(string[] words, int start)
        {
            return words.Skip(start).Select(byte.Parse).ToArray();
        }
    }
}
