/*
 * Identifier built from named Guid components, with value equality, hashing and a string form that
 * joins every component. Equals, GetHashCode and ToString all include the three obsolete Guids and
 * treat the disks in list order. Validation requires Ram and Motherboard to differ from Guid.Empty
 * and requires Disk to have at least one entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Communication.Validation;

namespace Communication
{
    [Serializable]
    public class HWID : IEquatable<HWID>
    {
        [Obsolete]
        public Guid Bios { get; set; }
        [Obsolete]
        public Guid Cpu { get; set; }
        [Obsolete]
        public Guid Assembler { get; set; }
        
        [NotDefault] 
        public Guid Ram { get; set; }
        [MinLength(1)] 
        public List<Guid> Disk { get; set; }
        [NotDefault]
        public Guid Motherboard { get; set; }

        public override bool Equals(object obj) => Equals(obj as HWID);
        public bool Equals(HWID other)
        {
            // Disk lists match when they are the same reference, or when both are non-null with
            // equal elements in the same order; so [a, b] and [b, a] differ, and null differs from
            // an empty list.
            return other != null &&
                   Bios.Equals(other.Bios) &&
                   Cpu.Equals(other.Cpu) &&
                   (Disk == other.Disk || (Disk != null && other.Disk != null && Disk.SequenceEqual(other.Disk))) &&
                   Assembler.Equals(other.Assembler) &&
                   Motherboard.Equals(other.Motherboard) &&
                   Ram.Equals(other.Ram);
        }

        public static bool operator ==(HWID? left, HWID? right) => EqualityComparer<HWID>.Default.Equals(left, right);
        public static bool operator !=(HWID? left, HWID? right) => !(left == right);
        public override string ToString()
        {
            return ToString("N");
        }

        /// <summary>
        /// Output is Bios|Cpu|disks|Assembler|Motherboard|Ram with the disks separated by spaces;
        /// the default "N" format prints each Guid as 32 hex digits without hyphens.
        /// </summary>
        public string ToString([StringSyntax("GuidFormat")] string? format)
        {
            return string.Join('|', 
                Bios.ToString(format),
                Cpu.ToString(format),
                string.Join<string>(' ', Disk.Select(x => x.ToString(format))),
                Assembler.ToString(format),
                Motherboard.ToString(format),
                Ram.ToString(format)
            );
        }

        public override int GetHashCode()
        {
            int hashCode = 1659011228;
            hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(Bios);
            hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(Cpu);
            // A null Disk adds nothing, so it hashes like an empty list; equal objects still
            // always get equal hashes.
            if (Disk != null)
            {
                foreach (var diskGuid in Disk)
                {
                    hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(diskGuid);
                }
            }
            hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(Assembler);
            hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(Motherboard);
            hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(Ram);
            return hashCode;
        }
    }
}
