using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://iam.ehealth.sk/2018-08/PatientDataResponse.xsd")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://iam.ehealth.sk/2018-08/PatientDataResponse.xsd", IsNullable=false)]
public class patientDataResponse
{
    private string birthNumberField;

    private string includedPatientDataField;

    private string jruzIdentifierField;

    private string personComputerNumberField;

    private string personMeaninglessIdentifierField;

    private patientDataResponsePresenceConfirmation presenceConfirmationField;

    private byte versionField;

    public string birthNumber
    {
        get
        {
            return this.birthNumberField;
        }
        set
        {
            this.birthNumberField = value;
        }
    }
    
    public string includedPatientData
    {
        get
        {
            return this.includedPatientDataField;
        }
        set
        {
            this.includedPatientDataField = value;
        }
    }

    public string jruzIdentifier
    {
        get
        {
            return this.jruzIdentifierField;
        }
        set
        {
            this.jruzIdentifierField = value;
        }
    }

    public string personComputerNumber
    {
        get
        {
            return this.personComputerNumberField;
        }
        set
        {
            this.personComputerNumberField = value;
        }
    }

    public string personMeaninglessIdentifier
    {
        get
        {
            return this.personMeaninglessIdentifierField;
        }
        set
        {
            this.personMeaninglessIdentifierField = value;
        }
    }

    public patientDataResponsePresenceConfirmation presenceConfirmation
    {
        get
        {
            return this.presenceConfirmationField;
        }
        set
        {
            this.presenceConfirmationField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public byte version
    {
        get
        {
            return this.versionField;
        }
        set
        {
            this.versionField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://iam.ehealth.sk/2018-08/PatientDataResponse.xsd")]
public class patientDataResponsePresenceConfirmation
{
    private System.Xml.XmlElement[] anyField;

    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public System.Xml.XmlElement[] Any
    {
        get
        {
            return this.anyField;
        }
        set
        {
            this.anyField = value;
        }
    }
}
