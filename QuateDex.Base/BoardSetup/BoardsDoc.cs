/*
 * Serializes a set of board configurations to XML and reads them back into the same set. Save
 * synchronizes the suite, then MakeDocument walks each board, and the MakeElement overloads turn
 * every part of a board into a nested element under one Boards root. Load walks the Board elements
 * in order and pairs each with the suite's board at the same position. For each part it calls the
 * matching Make* reader and assigns the fresh object onto that existing board. Readers look parts
 * up by element and attribute name, so those names must stay identical on both sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;

namespace QuateDex.Base.BoardSetup {
    public class BoardsDoc
    {
        /// <summary>
        /// This suite is both the source for Save and the target for Load; Load never adds or
        /// removes boards, it only replaces parts of boards already present.
        /// </summary>
        private readonly IBoardsSetup suite;

        public BoardsDoc(IBoardsSetup suite) {
            this.suite = suite;
        }

        /// <summary>
        /// Writes the whole suite as one XML document to the given stream.
        /// </summary>
        public void Save(Stream stream) {
            // Synchronize is called before the document is built, so anything it updates on the
            // boards is included in what gets written.
            suite.Synchronize();

            var doc = MakeDocument(suite);
            doc.Save(stream);
        }

        /// <summary>
        /// Every part of every board is attempted even when earlier parts fail. Each failure is
        /// wrapped with the part it belongs to, and all of them are thrown together after the loop.
        /// A failing part keeps its previous value because its assignment is skipped, while parts
        /// that succeeded stay applied, so a failed load can leave a board partly updated.
        /// </summary>
        public void Load(Stream stream) {
            // A stream that is not well-formed XML throws here, before any board is touched, and
            // that error is not wrapped like the per-part errors.
            var doc = XDocument.Load(stream);

            var exceptions = new List<Exception>();

            // If the root element is not named Boards this is null, and the loop below throws a
            // NullReferenceException outside the per-part handlers.
            var boardsElem = doc.Element("Boards");

            // The enumerator advances once per Board element, which keeps the document and the
            // suite aligned by index; Board elements past the suite's boards are not read.
            var setupsEnumerator = suite.Boards.GetEnumerator();

            // When the document has fewer Board elements than the suite has boards, the loop
            // simply ends; for example one element and two boards updates only the first board and
            // leaves the second as it was.
            foreach (var boardElem in boardsElem.Elements("Board")) {
                if (!setupsEnumerator.MoveNext())
                    break;
                var setup = setupsEnumerator.Current;

                // Each part has its own try, so one malformed or missing element does not stop the
                // others. A missing element yields null here; the reader's first attribute or
                // child lookup on it then throws, and that is recorded like any other parse error.
                try {
                    var mouseElem = boardElem.Element("MouseSetup");
                    setup.MouseSetup = MakeMouseSetup(mouseElem);
                }
                catch (Exception e) {
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.Mouse, e));
                }

                try {
                    var joystickElem = boardElem.Element("JoystickSetup");
                    setup.JoystickSetup = MakeJoystickSetup(joystickElem);
                }
                catch (Exception e) {
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.Joystick, e));
                }

                try {
                    var fingersElem = boardElem.Element("FingerSetup");
                    setup.FingerSetup = MakeFingerSetup(fingersElem);
                }
                catch (Exception e) {
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.Finger, e));
                }

                try {
                    var inputAxisElem = boardElem.Element("InputAxisSetup");
                    setup.InputAxisSetup = MakeInputAxisSetup(inputAxisElem);
                }
                catch (Exception e) {
                    // Errors from the input-axis part are tagged with BoardsDocComponent.Turn, so
                    // code inspecting the aggregated errors has to look for that value.
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.Turn, e));
                }

                try {
                    var accelElem = boardElem.Element("AccelSetup");
                    setup.AccelSetup = MakeAccelSetup(accelElem);
                }
                catch (Exception e) {
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.Accel, e));
                }

                try {
                    var barometerElem = boardElem.Element("BarometerSetup");
                    setup.BarometerSetup = MakeBarometerSetup(barometerElem);
                }
                catch (Exception e) {
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.Barometer, e));
                }

                try {
                    var emulationElem = boardElem.Element("EmulationModes");
                    setup.EmulationModes = MakeEmulationModes(emulationElem);
                }
                catch (Exception e) {
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.EmulationModes, e));
                }

                try {
                    var userInfoElem = boardElem.Element("UserInfo");
                    setup.UserInfo = MakeUserInfo(userInfoElem);
                }
                catch (Exception e) {
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.UserInfo, e));
                }

                try {
                    var imuConfigElem = boardElem.Element("ImuConfig");
                    setup.ImuConfig = MakeImuConfig(imuConfigElem);
                }
                catch (Exception e) {
                    exceptions.Add(new BoardsDocException(BoardsDocComponent.ImuConfig, e));
                }

            }

            // Throwing only after the loop means every board has been processed first; each inner
            // exception is a BoardsDocException naming the component that failed.
            if (exceptions.Count != 0) {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// Builds a new mouse setup from the Mode attribute and the children of AxisMotionLinks.
        /// </summary>
        private static IMouseSetup MakeMouseSetup(XElement elem) {
            var result = new MouseSetup();

            MouseMode mode;
            // The TryParse result is ignored, so an unrecognized Mode name leaves mode at the
            // enum's default (zero) value instead of failing; a missing Mode attribute still
            // throws because Value is read from null.
            Enum.TryParse(elem.Attribute("Mode").Value, out mode);
            result.Mode = mode;

            var links = new List<MotionLink>();
            var linksElem = elem.Element("AxisMotionLinks");

            // Every child is read as a link whatever its element name; an empty AxisMotionLinks
            // gives an empty list, but a missing one throws.
            foreach (var linkElem in linksElem.Elements()) {
                links.Add(MakeAxisMotionLink(linkElem));
            }

            result.AxisMotionLinks = links;

            return result;
        }

        /// <summary>
        /// Same shape as the mouse reader, without a mode attribute.
        /// </summary>
        private static IJoystickSetup MakeJoystickSetup(XElement elem) {
            var result = new JoystickSetup();

            var links = new List<MotionLink>();
            var linksElem = elem.Element("AxisMotionLinks");

            foreach (var linkElem in linksElem.Elements()) {
                links.Add(MakeAxisMotionLink(linkElem));
            }

            result.AxisMotionLinks = links;

            return result;
        }

        /// <summary>
        /// The links read from SensorTriggerLinks become the setup's Sensors.
        /// </summary>
        private static IFingerSetup MakeFingerSetup(XElement elem) {
            var result = new FingerSetup();

            var links = new List<SensorTriggerLink>();
            var linksElem = elem.Element("SensorTriggerLinks");

            foreach (var linkElem in linksElem.Elements()) {
                links.Add(MakeSensorTriggerLink(linkElem));
            }

            result.Sensors = links;

            return result;
        }

        /// <summary>
        /// The list element is TurnAxisLinks, the same name the writer uses for this setup, and
        /// each child is turned into an InputAxisLink by MakeTurnAxisLink.
        /// </summary>
        private static IInputAxisSetup MakeInputAxisSetup(XElement elem) {
            var result = new InputAxisSetup();

            var links = new List<InputAxisLink>();
            var linksElem = elem.Element("TurnAxisLinks");

            foreach (var linkElem in linksElem.Elements()) {
                links.Add(MakeTurnAxisLink(linkElem));
            }

            result.TriggerLinks = links;

            return result;
        }

        /// <summary>
        /// Reads AccelAxisLinks children into the setup's TriggerLinks.
        /// </summary>
        private static IAccelSetup MakeAccelSetup(XElement elem) {
            var result = new AccelSetup();

            var links = new List<AccelAxisLink>();
            var linksElem = elem.Element("AccelAxisLinks");

            foreach (var linkElem in linksElem.Elements()) {
                links.Add(MakeAccelAxisLink(linkElem));
            }

            result.TriggerLinks = links;

            return result;
        }

        /// <summary>
        /// Reads Triggers children into key triggers; each must satisfy MakeKeyTrigger or the whole
        /// barometer part fails.
        /// </summary>
        private static IBarometerSetup MakeBarometerSetup(XElement elem) {
            var result = new BarometerSetup();

            var triggers = new List<KeyTrigger>();
            var triggersElem = elem.Element("Triggers");

            foreach (var triggerElem in triggersElem.Elements()) {
                triggers.Add(MakeKeyTrigger(triggerElem));
            }

            result.Triggers = triggers;

            return result;
        }

        /// <summary>
        /// Builds one motion link from attributes only; every listed attribute must be present,
        /// since each read dereferences the attribute.
        /// </summary>
        private static MotionLink MakeAxisMotionLink(XElement elem) {
            AxisMode axisMode;
            // An unknown AxisMode name falls back to the enum's zero value rather than failing.
            Enum.TryParse(elem.Attribute("AxisMode").Value, out axisMode);

            return new MotionLink {
                IsEnabled = elem.Attribute("IsEnabled").GetBool(),
                RealAxis = Vector3fEncoder.Parse(elem.Attribute("RealAxis").Value),
                VirtualAxis = elem.Attribute("VirtualAxis").GetByte(),
                Factor = elem.Attribute("Factor").GetFloat(),
                AxisMode = axisMode,
            };
        }

        /// <summary>
        /// Reads one key trigger; Keys goes through KeySetEncoder.Parse, the counterpart of the
        /// Encode call in the trigger writer.
        /// </summary>
        private static KeyTrigger MakeKeyTrigger(XElement elem) {
            return new KeyTrigger {
                IsEnabled = elem.Attribute("IsEnabled").GetBool(),
                Target = (KeyTarget) Enum.Parse(typeof(KeyTarget), elem.Attribute("Target").Value),
                Limit = elem.Attribute("Limit").GetByte(0),
                MinValue = elem.Attribute("MinValue").GetFloat(),
                MaxValue = elem.Attribute("MaxValue").GetFloat(),
                Keys = KeySetEncoder.Parse(elem.Attribute("Keys").Value),
            };
        }

        /// <summary>
        /// A sensor link needs all three children, SensorDescriptor, PrimaryTrigger and
        /// SecondaryTrigger; any one missing makes the lookup on null throw.
        /// </summary>
        private static SensorTriggerLink MakeSensorTriggerLink(XElement elem) {
            var result = new SensorTriggerLink();

            var descriptorElem = elem.Element("SensorDescriptor");
            result.Info = new SensorDescriptor {
                MinValue = descriptorElem.Attribute("MinValue").GetFloat(),
                MaxValue = descriptorElem.Attribute("MaxValue").GetFloat(),
                HysteresisValue = descriptorElem.Attribute("HysteresisValue").GetFloat(),
                ConfidenceTime = descriptorElem.Attribute("ConfidenceTime").GetFloat(),
                FilterFactor = descriptorElem.Attribute("FilterFactor").GetFloat(),
                Tag = descriptorElem.Attribute("Tag").GetByte(),
            };

            var pTrigger = elem.Element("PrimaryTrigger");
            result.PrimaryTrigger = MakeKeyTrigger(pTrigger);

            var sTrigger = elem.Element("SecondaryTrigger");
            result.SecondaryTrigger = MakeKeyTrigger(sTrigger);

            return result;
        }

        /// <summary>
        /// Both triggers are parsed before the attributes. The mode comes from an attribute named
        /// Mode, while motion links store the same AxisMode type under AxisMode.
        /// </summary>
        private static InputAxisLink MakeTurnAxisLink(XElement elem) {
            var pTrigger = MakeKeyTrigger(elem.Element("PrimaryTrigger"));
            var sTrigger = MakeKeyTrigger(elem.Element("SecondaryTrigger"));

            Vector3f realAxis = Vector3fEncoder.Parse(elem.Attribute("RealAxis").Value);

            AxisMode axisMode;
            // As with motion links, an unknown mode name leaves the enum's zero value.
            Enum.TryParse(elem.Attribute("Mode").Value, out axisMode);

            return new InputAxisLink {
                IsEnabled = elem.Attribute("IsEnabled").GetBool(),
                Mode = axisMode,
                RealAxis = realAxis,
                PrimaryTrigger = pTrigger,
                SecondaryTrigger = sTrigger,
            };
        }

        /// <summary>
        /// Same as MakeTurnAxisLink without a mode attribute.
        /// </summary>
        private static AccelAxisLink MakeAccelAxisLink(XElement elem) {
            var pTrigger = MakeKeyTrigger(elem.Element("PrimaryTrigger"));
            var sTrigger = MakeKeyTrigger(elem.Element("SecondaryTrigger"));

            Vector3f realAxis = Vector3fEncoder.Parse(elem.Attribute("RealAxis").Value);

            return new AccelAxisLink {
                IsEnabled = elem.Attribute("IsEnabled").GetBool(),
                RealAxis = realAxis,
                PrimaryTrigger = pTrigger,
                SecondaryTrigger = sTrigger,
            };
        }

        /// <summary>
        /// Each flag is read from a same-named attribute on the one EmulationModes element.
        /// </summary>
        private static EmulationModes MakeEmulationModes(XElement elem) {
            return new EmulationModes {
                Mouse = elem.Attribute("Mouse").GetBool(),
                Joystick = elem.Attribute("Joystick").GetBool(),
                Fingers = elem.Attribute("Fingers").GetBool(),
                InputAxis = elem.Attribute("InputAxis").GetBool(),
                Acceleration = elem.Attribute("Acceleration").GetBool(),
                Barometer = elem.Attribute("Barometer").GetBool(),
            };
        }

        /// <summary>
        /// Rebuilds the index-to-tag map from IndexesToTags. Only children named IndexToTag are
        /// read, unlike the link lists, which take every child.
        /// </summary>
        private static ExternalSensorAssembly MakeExternalSensorAssembly(XElement elem) {
            var indexesToTags = new Dictionary<int, int>();

            var indexesToTagsElem = elem.Element("IndexesToTags");

            foreach (var pair in indexesToTagsElem.Elements("IndexToTag")) {
                var index = pair.Attribute("Index").GetInt();
                var tag = pair.Attribute("Tag").GetInt();

                // The indexer overwrites, so a repeated Index keeps the last tag: entries 1→4 then
                // 1→7 give {1: 7} instead of throwing.
                indexesToTags[index] = tag;
            }

            return new ExternalSensorAssembly(indexesToTags);
        }

        /// <summary>
        /// The enum name lives in a Value attribute; an unknown name yields the zero value.
        /// </summary>
        private static PlateOrientation MakeOrientation(XElement elem) {
            PlateOrientation result;
            Enum.TryParse(elem.Attribute("Value").Value, out result);
            return result;
        }

        /// <summary>
        /// Same pattern as MakeOrientation, with the same zero-value fallback.
        /// </summary>
        private static BoardBodyPosition MakePosition(XElement elem) {
            BoardBodyPosition result;
            Enum.TryParse(elem.Attribute("Value").Value, out result);
            return result;
        }

        /// <summary>
        /// All three children must exist; a missing one throws and the whole UserInfo part keeps
        /// its old value.
        /// </summary>
        private static IBoardUserInfo MakeUserInfo(XElement elem) {
            var sensorParamsElem = elem.Element("ExternalSensorAssembly");
            var positionElem = elem.Element("Position");
            var orientationElem = elem.Element("Orientation");

            var position = MakePosition(positionElem);
            var orientation = MakeOrientation(orientationElem);

            var sensorParams = MakeExternalSensorAssembly(sensorParamsElem);

            return new BoardUserInfo(position, orientation, sensorParams);
        }

        /// <summary>
        /// The three enum attributes fall back to their zero values on unknown names, while the
        /// numeric attributes go through the Get* helpers and must be present.
        /// </summary>
        private static ImuConfig MakeImuConfig(XElement elem) {
            ImuFilterType filterType;
            Enum.TryParse(elem.Attribute("FilterType").Value, out filterType);

            AccelerometerScale accelScale;
            Enum.TryParse(elem.Attribute("AccelerometerScale").Value, out accelScale);

            GyroScale gyroScale;
            Enum.TryParse(elem.Attribute("GyroScale").Value, out gyroScale);

            return new ImuConfig {
                FilterType = filterType,
                MadgwickBeta = elem.Attribute("MadgwickBeta").GetFloat(),
                MahonyKp = elem.Attribute("MahonyKp").GetFloat(),
                MahonyKi = elem.Attribute("MahonyKi").GetFloat(),
                PressureFilterA = elem.Attribute("PressureFilterA").GetFloat(),
                MagneticFilterA = elem.Attribute("MagneticFilterA").GetFloat(),
                TickTime = elem.Attribute("TickTime").GetUInt32(),
                AccelerometerScale = accelScale,
                GyroScale = gyroScale,
                AccelerometerDlpfLevel = elem.Attribute("AccelerometerDlpfLevel").GetByte(),
                GyroDlpfLevel = elem.Attribute("GyroDlpfLevel").GetByte(),
            };
        }

        /// <summary>
        /// Attribute names here must stay in step with MakeAxisMotionLink. Bool and float values
        /// are passed as objects, which XAttribute formats through XmlConvert, so the output does
        /// not depend on the current culture.
        /// </summary>
        private static XElement MakeElement(MotionLink axis, string key = "AxisMotionLink") {
            return new XElement(key,
                new XAttribute("IsEnabled", axis.IsEnabled),
                new XAttribute("RealAxis", Vector3fEncoder.Encode(axis.RealAxis)),
                new XAttribute("VirtualAxis", axis.VirtualAxis.ToString()),
                new XAttribute("Factor", axis.Factor),
                new XAttribute("AxisMode", axis.AxisMode.ToString()));
        }

        /// <summary>
        /// A null Keys array is written as an encoded empty set, so saving does not fail on it;
        /// loading gives back whatever KeySetEncoder.Parse returns for that encoding.
        /// </summary>
        private static XElement MakeElement(KeyTrigger trigger, string key = "KeyTrigger") {
            return new XElement(key,
                new XAttribute("IsEnabled", trigger.IsEnabled),
                new XAttribute("Target", trigger.Target.ToString()),
                new XAttribute("Limit", trigger.Limit),
                new XAttribute("MinValue", trigger.MinValue),
                new XAttribute("MaxValue", trigger.MaxValue),
                new XAttribute("Keys", KeySetEncoder.Encode(trigger.Keys ?? new Int16[] {})));
        }

        /// <summary>
        /// Each attribute name matches a read in MakeSensorTriggerLink.
        /// </summary>
        private static XElement MakeElement(SensorDescriptor value, string key = "SensorDescriptor") {
            return new XElement(key,
                new XAttribute("MinValue", value.MinValue),
                new XAttribute("MaxValue", value.MaxValue),
                new XAttribute("HysteresisValue", value.HysteresisValue),
                new XAttribute("ConfidenceTime", value.ConfidenceTime),
                new XAttribute("FilterFactor", value.FilterFactor),
                new XAttribute("Tag", value.Tag));
        }

        /// <summary>
        /// Child names passed here are exactly the ones MakeSensorTriggerLink looks up, so changing
        /// either side breaks loading of finger setups.
        /// </summary>
        private static XElement MakeElement(SensorTriggerLink link, string key = "SensorTriggerLink"){
            return new XElement(key,
                MakeElement(link.Info, "SensorDescriptor"),
                MakeElement(link.PrimaryTrigger, "PrimaryTrigger"),
                MakeElement(link.SecondaryTrigger, "SecondaryTrigger")
            );
        }

        /// <summary>
        /// The mode is written under Mode, the attribute MakeTurnAxisLink reads.
        /// </summary>
        private static XElement MakeElement(InputAxisLink value, string key = "InputAxisLink") {
            return new XElement(key,
                new XAttribute("IsEnabled", value.IsEnabled),
                new XAttribute("Mode", value.Mode.ToString()),
                new XAttribute("RealAxis", Vector3fEncoder.Encode(value.RealAxis)),
                MakeElement(value.PrimaryTrigger, "PrimaryTrigger"),
                MakeElement(value.SecondaryTrigger, "SecondaryTrigger")
            );
        }

        /// <summary>
        /// Mirrors MakeAccelAxisLink: two trigger children plus IsEnabled and RealAxis attributes.
        /// </summary>
        private static XElement MakeElement(AccelAxisLink value, string key = "AccelAxisLink") {
            return new XElement(key,
                new XAttribute("IsEnabled", value.IsEnabled),
                new XAttribute("RealAxis", Vector3fEncoder.Encode(value.RealAxis)),
                MakeElement(value.PrimaryTrigger, "PrimaryTrigger"),
                MakeElement(value.SecondaryTrigger, "SecondaryTrigger")
            );
        }

        /// <summary>
        /// Each link becomes an AxisMotionLink child; the reader ignores child names, so only the
        /// AxisMotionLinks wrapper and the Mode attribute names matter.
        /// </summary>
        private static XElement MakeElement(IMouseSetup mouseSetup, string key = "MouseSetup") {
            var axesElem = new XElement("AxisMotionLinks");
            mouseSetup.AxisMotionLinks.ForEach(x => {
                axesElem.Add(MakeElement(x, "AxisMotionLink"));
            });

            return new XElement(key,
                new XAttribute("Mode", mouseSetup.Mode.ToString()),
                axesElem
            );
        }

        /// <summary>
        /// Same as the mouse writer without the Mode attribute.
        /// </summary>
        private static XElement MakeElement(IJoystickSetup joystickSetup, string key = "JoystickSetup") {
            var axesElem = new XElement("AxisMotionLinks");
            joystickSetup.AxisMotionLinks.ForEach(x => {
                axesElem.Add(MakeElement(x, "AxisMotionLink"));
            });

            return new XElement(key,
                axesElem
            );
        }

        /// <summary>
        /// Wraps each sensor link in SensorTriggerLinks, the list name MakeFingerSetup reads.
        /// </summary>
        private static XElement MakeElement(IFingerSetup fingerSetup, string key = "FingerSetup") {
            var linksElem = new XElement("SensorTriggerLinks");
            fingerSetup.Sensors.ForEach(x => {
                linksElem.Add(MakeElement(x, "SensorTriggerLink"));
            });

            return new XElement(key, linksElem);
        }

        /// <summary>
        /// Uses TurnAxisLinks as the wrapper name, matching MakeInputAxisSetup.
        /// </summary>
        private static XElement MakeElement(IInputAxisSetup value, string key = "InputAxisSetup") {
            var linksElem = new XElement("TurnAxisLinks");
            value.TriggerLinks.ForEach(x => {
                linksElem.Add(MakeElement(x, "InputAxisLink"));
            });

            return new XElement(key, linksElem);
        }

        /// <summary>
        /// Wraps each accel link in AccelAxisLinks, the list name MakeAccelSetup reads.
        /// </summary>
        private static XElement MakeElement(IAccelSetup value, string key = "AccelSetup") {
            var linksElem = new XElement("AccelAxisLinks");
            value.TriggerLinks.ForEach(x => {
                linksElem.Add(MakeElement(x, "AccelAxisLink"));
            });

            return new XElement(key, linksElem);
        }

        /// <summary>
        /// Barometer triggers go in a Triggers wrapper, each written as a KeyTrigger child.
        /// </summary>
        private static XElement MakeElement(IBarometerSetup value, string key = "BarometerSetup") {
            var triggersElem = new XElement("Triggers");
            value.Triggers.ForEach(x => {
                triggersElem.Add(MakeElement(x, "KeyTrigger"));
            });

            return new XElement(key, triggersElem);
        }

        /// <summary>
        /// One attribute per flag, with the same names MakeEmulationModes reads.
        /// </summary>
        private static XElement MakeElement(EmulationModes value, string key = "EmulationModes") {
            return new XElement(key,
                new XAttribute("Mouse", value.Mouse),
                new XAttribute("Joystick", value.Joystick),
                new XAttribute("Fingers", value.Fingers),
                new XAttribute("InputAxis", value.InputAxis),
                new XAttribute("Acceleration", value.Acceleration),
                new XAttribute("Barometer", value.Barometer));
        }

        /// <summary>
        /// Lists each index from Indexes with its FindTag result as an IndexToTag child; this list
        /// must keep that child name because its reader filters by it.
        /// </summary>
        private static XElement MakeElement(ExternalSensorAssembly value, string key = "ExternalSensorAssembly") {
            var result = new XElement(key);

            var indexesToTags = new XElement("IndexesToTags");
            foreach (var index in value.Indexes) {
                var tag = value.FindTag(index);
                var elem = new XElement("IndexToTag",
                                new XAttribute("Index", index),
                                new XAttribute("Tag", tag)
                            );
                indexesToTags.Add(elem);
            }

            result.Add(indexesToTags);

            return result;
        }

        /// <summary>
        /// Stores the enum name in a Value attribute, read back by MakePosition.
        /// </summary>
        private static XElement MakeElement(BoardBodyPosition value, string key = "Position") {
            return new XElement(key,
                new XAttribute("Value", value.ToString())
            );
        }

        /// <summary>
        /// Stores the enum name in a Value attribute, read back by MakeOrientation.
        /// </summary>
        private static XElement MakeElement(PlateOrientation value, string key = "Orientation") {
            return new XElement(key,
                new XAttribute("Value", value.ToString())
            );
        }

        /// <summary>
        /// Child names here must match the three lookups in MakeUserInfo.
        /// </summary>
        private static XElement MakeElement(IBoardUserInfo value, string key = "UserInfo") {
            return new XElement(key,
                MakeElement(value.Position, "Position"),
                MakeElement(value.Orientation, "Orientation"),
                MakeElement(value.SensorAssembly, "ExternalSensorAssembly")
            );
        }

        /// <summary>
        /// Enums are written by name and numbers through XAttribute formatting, matching the
        /// TryParse and Get* reads in MakeImuConfig.
        /// </summary>
        private static XElement MakeElement(ImuConfig value, string key = "ImuConfig") {
            return new XElement(key,
                new XAttribute("FilterType", value.FilterType.ToString()),
                new XAttribute("MadgwickBeta", value.MadgwickBeta),
                new XAttribute("MahonyKp", value.MahonyKp),
                new XAttribute("MahonyKi", value.MahonyKi),
                new XAttribute("PressureFilterA", value.PressureFilterA),
                new XAttribute("MagneticFilterA", value.MagneticFilterA),
                new XAttribute("TickTime", value.TickTime),
                new XAttribute("AccelerometerScale", value.AccelerometerScale.ToString()),
                new XAttribute("GyroScale", value.GyroScale.ToString()),
                new XAttribute("AccelerometerDlpfLevel", value.AccelerometerDlpfLevel),
                new XAttribute("GyroDlpfLevel", value.GyroDlpfLevel)
            );
        }

        /// <summary>
        /// EmulationModes is written between FingerSetup and InputAxisSetup; order does not matter
        /// on load because each part is found by name.
        /// </summary>
        private static XElement MakeElement(IBoardSetup value, string key = "Board") {
            return new XElement(key,
                MakeElement(value.MouseSetup, "MouseSetup"),
                MakeElement(value.JoystickSetup, "JoystickSetup"),
                MakeElement(value.FingerSetup, "FingerSetup"),
                MakeElement(value.EmulationModes, "EmulationModes"),
                MakeElement(value.InputAxisSetup, "InputAxisSetup"),
                MakeElement(value.AccelSetup, "AccelSetup"),
                MakeElement(value.BarometerSetup, "BarometerSetup"),
                MakeElement(value.UserInfo, "UserInfo"),
                MakeElement(value.ImuConfig, "ImuConfig")
            );
        }

        /// <summary>
        /// Boards are written in the suite's enumeration order, which Load relies on to match each
        /// Board element to the board at the same position.
        /// </summary>
        private static XDocument MakeDocument(IBoardsSetup suite) {
            // A null standalone value leaves the standalone setting out of the declaration.
            var decl = new XDeclaration("1.0", "UTF-8", null);
            var boardsElem = new XElement("Boards");

            foreach (var board in suite.Boards) {
                var boardElem = MakeElement(board, "Board");
                boardsElem.Add(boardElem);
            }

            return new XDocument(decl, boardsElem);
        }
    }
}
