using System;
using System.Collections.Generic;

namespace IBConnector
{
    /// <summary>
    /// Class that represents a list of potential allocations, each
    /// with the name of the account the allocation should be made to
    /// and the amount that allocation should contain.
    /// </summary>
    public class AllocationProfile
    {
        // initialize the member variables for
        // the profile name and the collection of
        // allocations in this profile
        private string m_profile;
        /// <summary>
        /// Written as a bare integer into the &lt;Type&gt; element; its meaning is not defined
        /// here.
        /// </summary>
        private int m_alloc_type;
        private List<Allocation> m_allocations;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AllocationProfile(string name, int type)
        {
            this.Name = name;
            this.Type = type;
            m_allocations = new List<Allocation>();
        }

        /// <summary>
        /// Format the alloation profile to an xml string for processing.
        /// </summary>
        public string ToXmlString()
        {
            // start the output string
            string output = "<Profile><ProfName>";
            output += this.m_profile;
            output += "</ProfName><Type>";
            output += this.m_alloc_type;
            output += "</Type><ListOfAllocations>";
            // add each allocation to the string
            foreach (Allocation a in m_allocations)
            {
                output += a.ToXmlString();
            }
            output += "</ListOfAllocations></Profile>";
            return output;
        }

        /// <summary>
        /// Pipe-separated account|amount pairs, e.g. "A|50|B|50". Throws when the profile has no
        /// allocations, since element 0 is read first.
        /// </summary>
        public string AllocationsToString()
        {
            string output = this.Allocations[0].Account + "|" + this.Allocations[0].Amount;
            for (int i = 1; i < m_allocations.Count; i++)
            {
                output += "|" + this.Allocations[i].Account + "|" + this.Allocations[i].Amount;
            }
            return output;
        }

        /// <summary>
        /// Parse an allocations string
        /// to assign allocations to an allocation profile
        /// </summary>
        public bool AllocationsFromString(string allocString)
        {
            try
            {
                // Expected form is "account/amount" entries separated by commas, e.g. "A/60,B/40"
                // gives two allocations.
                string[] allocs = allocString.Split(new char[] { ',' });
                string[] entry;
                for (int i = 0; i < allocs.Length; i++)
                {
                    entry = allocs[i].Split(new char[] { '/' });
                    // Allocations parsed before a bad entry stay in the list even though false is
                    // returned; existing allocations are never cleared.
                    Allocations.Add(new Allocation(entry[0], double.Parse(entry[1])));
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a null string, a missing "/" or a non-numeric amount, is
                // reported as false rather than thrown.
                return false;
            }
        }

        /// <summary>
        /// Read/Write access to the name of the profile.
        /// </summary>
        public string Name
        {
            get { return m_profile; }
            set { m_profile = value; }
        }

        public int Type
        {
            get { return m_alloc_type; }
            set { m_alloc_type = value; }
        }

        /// <summary>
        /// Read/Write access to the allocation list.
        /// </summary>
        public List<Allocation> Allocations
        {
            get { return m_allocations; }
            set { m_allocations = value; }
        }
    }
}
