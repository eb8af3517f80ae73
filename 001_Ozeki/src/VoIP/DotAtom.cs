/*
 * Holds a dotted name as a first atom plus the atoms after it. It renders them joined with dots
 * and copies the atom list when cloned.
 */
namespace Ozeki.VoIP {
    using System.Collections.Generic;
    using System.Text;

    internal class DotAtom : ISIPMessagePart, ISIPCloneable<DotAtom> {
        public string Atom { get; private set; }
        public IEnumerable<string> Atoms { get; private set; }

        public DotAtom(string atom, IEnumerable<string> atoms) {
            Atom = atom;
            Atoms = atoms;
        }

        public DotAtom(string atom)
            : this(atom, new string[0]) {
        }

        public string SIPStringPart() {
            var result = new StringBuilder();
            result.Append(Atom);
            foreach (var atom in Atoms) {
                // Each later atom gets a leading dot, so atom "a" with atoms {"b", "c"} renders as
                // "a.b.c". With no later atoms, only the first atom is written.
                result.Append('.').Append(atom);
            }
            return result.ToString();
        }

        public DotAtom SIPClone() {
            // The atoms go into a new list so the clone does not share the original sequence.
            var atoms = new List<string>();
            foreach (var atom in Atoms) {
                atoms.Add(atom);
            }
            return new DotAtom(Atom, atoms);
        }
    }
}
