/*
 * Holds a pair of text values, Dependent_DskName and Antecedent_DskNo, both set to empty strings
 * by the constructor.
 */
using System;

namespace CalvoTra
{
    public class DskPartitionEntiry
    {
        public String Dependent_DskName { get; set; }
        public String Antecedent_DskNo { get; set; }

        public DskPartitionEntiry()
        {
            this.Dependent_DskName = String.Empty;
            this.Antecedent_DskNo = String.Empty;
        }
    }
}
