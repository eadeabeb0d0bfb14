/*
 * Base for all players, holding an identity, the current hand, a display name and two strategy
 * objects. The strategies are excluded from XML and are saved instead as their type names through
 * BidLogicClassName and NextCardLogicClassName, whose setters rebuild instances by reflection when
 * the XML is read back.
 */
using MiniBridge.Core.Logic;
using System;
using System.Xml.Serialization;

namespace MiniBridge.Core.Model
{
    [Serializable]
    [XmlInclude(typeof(HumanPlayer))]
    [XmlInclude(typeof(ComputerPlayer))]
    [XmlInclude(typeof(RemotePlayer))]
    public abstract class Player
    {
        /// <summary>
        /// A new Guid is made per instance unless overwritten, as by deserialization;
        /// Game.GetPlayerScore matches hands to players by it.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        public Hand Hand { get; set; }

        public string DisplayName { get; set; }

        public string BidLogicClassName
        {
            get
            {
                if (this.BidLogic != null)
                {
                    // GetType().ToString() gives the namespace-qualified name without the
                    // assembly, which is the string the setter later resolves with Type.GetType.
                    return this.BidLogic.GetType().ToString();
                }

                return null;
            }
            set
            {
                // A null name leaves the current logic in place instead of clearing it.
                if (value != null)
                {
                    this.BidLogic = CreateLogic<IBidLogic>(value);
                }
            }
        }

        [XmlIgnore]
        public IBidLogic BidLogic { get; set; }

        public string NextCardLogicClassName
        {
            get
            {
                if (this.NextCardLogic != null)
                {
                    return this.NextCardLogic.GetType().ToString();
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    this.NextCardLogic = CreateLogic<INextCardLogic>(value);
                }
            }
        }

        [XmlIgnore]
        public INextCardLogic NextCardLogic { get; set; }

        private static T CreateLogic<T>(string typeName)
        {
            var type = Type.GetType(typeName);
            // A resolved type that does not implement T, or is abstract or an interface, raises
            // InvalidCastException; a valid type also needs a public parameterless constructor for
            // Activator.CreateInstance.
            if (type != null && (!typeof(T).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface))
            {
                throw new InvalidCastException($"Type '{typeName}' is not a valid {typeof(T).Name} implementation");
            }

            return (T)Activator.CreateInstance(type);
        }
    }
}
