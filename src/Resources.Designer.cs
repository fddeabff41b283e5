namespace UapkiClient {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("UapkiClient.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        public static string About_ExpertConclusion {
            get {
                return ResourceManager.GetString("About_ExpertConclusion", resourceCulture);
            }
        }
        
        public static string About_Title {
            get {
                return ResourceManager.GetString("About_Title", resourceCulture);
            }
        }
        
        public static string About_UapkiVersion {
            get {
                return ResourceManager.GetString("About_UapkiVersion", resourceCulture);
            }
        }
        
        public static string About_Version {
            get {
                return ResourceManager.GetString("About_Version", resourceCulture);
            }
        }
        
        public static string Advanced {
            get {
                return ResourceManager.GetString("Advanced", resourceCulture);
            }
        }
        
        public static string BasicConstraints {
            get {
                return ResourceManager.GetString("BasicConstraints", resourceCulture);
            }
        }
        
        public static string Bits {
            get {
                return ResourceManager.GetString("Bits", resourceCulture);
            }
        }
        
        public static string Btn_Add {
            get {
                return ResourceManager.GetString("Btn_Add", resourceCulture);
            }
        }
        
        public static string Btn_Cancel {
            get {
                return ResourceManager.GetString("Btn_Cancel", resourceCulture);
            }
        }
        
        public static string Btn_Clear {
            get {
                return ResourceManager.GetString("Btn_Clear", resourceCulture);
            }
        }
        
        public static string Btn_Close {
            get {
                return ResourceManager.GetString("Btn_Close", resourceCulture);
            }
        }
        
        public static string Btn_No {
            get {
                return ResourceManager.GetString("Btn_No", resourceCulture);
            }
        }
        
        public static string Btn_OK {
            get {
                return ResourceManager.GetString("Btn_OK", resourceCulture);
            }
        }
        
        public static string Btn_Refresh {
            get {
                return ResourceManager.GetString("Btn_Refresh", resourceCulture);
            }
        }
        
        public static string Btn_Remove {
            get {
                return ResourceManager.GetString("Btn_Remove", resourceCulture);
            }
        }
        
        public static string Btn_Save {
            get {
                return ResourceManager.GetString("Btn_Save", resourceCulture);
            }
        }
        
        public static string Btn_Sign {
            get {
                return ResourceManager.GetString("Btn_Sign", resourceCulture);
            }
        }
        
        public static string Btn_Yes {
            get {
                return ResourceManager.GetString("Btn_Yes", resourceCulture);
            }
        }
        
        public static string CaCerts {
            get {
                return ResourceManager.GetString("CaCerts", resourceCulture);
            }
        }
        
        public static string CertDetails_BtnVerifyCrl {
            get {
                return ResourceManager.GetString("CertDetails_BtnVerifyCrl", resourceCulture);
            }
        }
        
        public static string CertDetails_BtnVerifyOcsp {
            get {
                return ResourceManager.GetString("CertDetails_BtnVerifyOcsp", resourceCulture);
            }
        }
        
        public static string CertDetails_ColField {
            get {
                return ResourceManager.GetString("CertDetails_ColField", resourceCulture);
            }
        }
        
        public static string CertDetails_ColValue {
            get {
                return ResourceManager.GetString("CertDetails_ColValue", resourceCulture);
            }
        }
        
        public static string CertDetails_CrlSignatureInvalid {
            get {
                return ResourceManager.GetString("CertDetails_CrlSignatureInvalid", resourceCulture);
            }
        }
        
        public static string CertDetails_CrlStatusPrefix {
            get {
                return ResourceManager.GetString("CertDetails_CrlStatusPrefix", resourceCulture);
            }
        }
        
        public static string CertDetails_ExtValueLabel {
            get {
                return ResourceManager.GetString("CertDetails_ExtValueLabel", resourceCulture);
            }
        }
        
        public static string CertDetails_OcspSignatureInvalid {
            get {
                return ResourceManager.GetString("CertDetails_OcspSignatureInvalid", resourceCulture);
            }
        }
        
        public static string CertDetails_OcspStatusPrefix {
            get {
                return ResourceManager.GetString("CertDetails_OcspStatusPrefix", resourceCulture);
            }
        }
        
        public static string CertDetails_RevocationReason {
            get {
                return ResourceManager.GetString("CertDetails_RevocationReason", resourceCulture);
            }
        }
        
        public static string CertDetails_RevocationTime {
            get {
                return ResourceManager.GetString("CertDetails_RevocationTime", resourceCulture);
            }
        }
        
        public static string CertDetails_StatusExpired {
            get {
                return ResourceManager.GetString("CertDetails_StatusExpired", resourceCulture);
            }
        }
        
        public static string CertDetails_StatusGood {
            get {
                return ResourceManager.GetString("CertDetails_StatusGood", resourceCulture);
            }
        }
        
        public static string CertDetails_StatusRevoked {
            get {
                return ResourceManager.GetString("CertDetails_StatusRevoked", resourceCulture);
            }
        }
        
        public static string CertDetails_StatusTitle {
            get {
                return ResourceManager.GetString("CertDetails_StatusTitle", resourceCulture);
            }
        }
        
        public static string CertDetails_Title {
            get {
                return ResourceManager.GetString("CertDetails_Title", resourceCulture);
            }
        }
        
        public static string CertificatePolicies {
            get {
                return ResourceManager.GetString("CertificatePolicies", resourceCulture);
            }
        }
        
        public static string Certs_BtnDelete {
            get {
                return ResourceManager.GetString("Certs_BtnDelete", resourceCulture);
            }
        }
        
        public static string Certs_BtnExport {
            get {
                return ResourceManager.GetString("Certs_BtnExport", resourceCulture);
            }
        }
        
        public static string Certs_BtnImport {
            get {
                return ResourceManager.GetString("Certs_BtnImport", resourceCulture);
            }
        }
        
        public static string Certs_BtnSearchImport {
            get {
                return ResourceManager.GetString("Certs_BtnSearchImport", resourceCulture);
            }
        }
        
        public static string Certs_BtnSelect {
            get {
                return ResourceManager.GetString("Certs_BtnSelect", resourceCulture);
            }
        }
        
        public static string Certs_BtnView {
            get {
                return ResourceManager.GetString("Certs_BtnView", resourceCulture);
            }
        }
        
        public static string Certs_ColAlgorithm {
            get {
                return ResourceManager.GetString("Certs_ColAlgorithm", resourceCulture);
            }
        }
        
        public static string Certs_DlgCertFileFilter {
            get {
                return ResourceManager.GetString("Certs_DlgCertFileFilter", resourceCulture);
            }
        }
        
        public static string Certs_DlgCertFilesFilter {
            get {
                return ResourceManager.GetString("Certs_DlgCertFilesFilter", resourceCulture);
            }
        }
        
        public static string Certs_DlgExportTitle {
            get {
                return ResourceManager.GetString("Certs_DlgExportTitle", resourceCulture);
            }
        }
        
        public static string Certs_DlgSelectTitle {
            get {
                return ResourceManager.GetString("Certs_DlgSelectTitle", resourceCulture);
            }
        }
        
        public static string Certs_FilterAll {
            get {
                return ResourceManager.GetString("Certs_FilterAll", resourceCulture);
            }
        }
        
        public static string Certs_FilterCa {
            get {
                return ResourceManager.GetString("Certs_FilterCa", resourceCulture);
            }
        }
        
        public static string Certs_FilterCmp {
            get {
                return ResourceManager.GetString("Certs_FilterCmp", resourceCulture);
            }
        }
        
        public static string Certs_FilterOcsp {
            get {
                return ResourceManager.GetString("Certs_FilterOcsp", resourceCulture);
            }
        }
        
        public static string Certs_FilterTsp {
            get {
                return ResourceManager.GetString("Certs_FilterTsp", resourceCulture);
            }
        }
        
        public static string Certs_FilterUsers {
            get {
                return ResourceManager.GetString("Certs_FilterUsers", resourceCulture);
            }
        }
        
        public static string Certs_MultiselectHint {
            get {
                return ResourceManager.GetString("Certs_MultiselectHint", resourceCulture);
            }
        }
        
        public static string Certs_SearchWatermark {
            get {
                return ResourceManager.GetString("Certs_SearchWatermark", resourceCulture);
            }
        }
        
        public static string ChgPwd_Confirm {
            get {
                return ResourceManager.GetString("ChgPwd_Confirm", resourceCulture);
            }
        }
        
        public static string ChgPwd_ConfirmWatermark {
            get {
                return ResourceManager.GetString("ChgPwd_ConfirmWatermark", resourceCulture);
            }
        }
        
        public static string ChgPwd_LengthError {
            get {
                return ResourceManager.GetString("ChgPwd_LengthError", resourceCulture);
            }
        }
        
        public static string ChgPwd_MismatchError {
            get {
                return ResourceManager.GetString("ChgPwd_MismatchError", resourceCulture);
            }
        }
        
        public static string ChgPwd_NewPassword {
            get {
                return ResourceManager.GetString("ChgPwd_NewPassword", resourceCulture);
            }
        }
        
        public static string ChgPwd_NewPasswordWatermark {
            get {
                return ResourceManager.GetString("ChgPwd_NewPasswordWatermark", resourceCulture);
            }
        }
        
        public static string ChgPwd_Success {
            get {
                return ResourceManager.GetString("ChgPwd_Success", resourceCulture);
            }
        }
        
        public static string ChgPwd_Title {
            get {
                return ResourceManager.GetString("ChgPwd_Title", resourceCulture);
            }
        }
        
        public static string Crl_ColField {
            get {
                return ResourceManager.GetString("Crl_ColField", resourceCulture);
            }
        }
        
        public static string Crl_ColReason {
            get {
                return ResourceManager.GetString("Crl_ColReason", resourceCulture);
            }
        }
        
        public static string Crl_ColRevDate {
            get {
                return ResourceManager.GetString("Crl_ColRevDate", resourceCulture);
            }
        }
        
        public static string Crl_ColValue {
            get {
                return ResourceManager.GetString("Crl_ColValue", resourceCulture);
            }
        }
        
        public static string Crl_RevokedCertsHeader {
            get {
                return ResourceManager.GetString("Crl_RevokedCertsHeader", resourceCulture);
            }
        }
        
        public static string Crl_SearchWatermark {
            get {
                return ResourceManager.GetString("Crl_SearchWatermark", resourceCulture);
            }
        }
        
        public static string Crl_Title {
            get {
                return ResourceManager.GetString("Crl_Title", resourceCulture);
            }
        }
        
        public static string CRLDistributionPoints {
            get {
                return ResourceManager.GetString("CRLDistributionPoints", resourceCulture);
            }
        }
        
        public static string Crls_ColCount {
            get {
                return ResourceManager.GetString("Crls_ColCount", resourceCulture);
            }
        }
        
        public static string Crls_ColDelta {
            get {
                return ResourceManager.GetString("Crls_ColDelta", resourceCulture);
            }
        }
        
        public static string Crls_ColIssuer {
            get {
                return ResourceManager.GetString("Crls_ColIssuer", resourceCulture);
            }
        }
        
        public static string Crls_ColNextUpdate {
            get {
                return ResourceManager.GetString("Crls_ColNextUpdate", resourceCulture);
            }
        }
        
        public static string Crls_ColNumber {
            get {
                return ResourceManager.GetString("Crls_ColNumber", resourceCulture);
            }
        }
        
        public static string Crls_ColThisUpdate {
            get {
                return ResourceManager.GetString("Crls_ColThisUpdate", resourceCulture);
            }
        }
        
        public static string Crls_Delete {
            get {
                return ResourceManager.GetString("Crls_Delete", resourceCulture);
            }
        }
        
        public static string Crls_Import {
            get {
                return ResourceManager.GetString("Crls_Import", resourceCulture);
            }
        }
        
        public static string Crls_Title {
            get {
                return ResourceManager.GetString("Crls_Title", resourceCulture);
            }
        }
        
        public static string Crls_View {
            get {
                return ResourceManager.GetString("Crls_View", resourceCulture);
            }
        }
        
        public static string CrlSign {
            get {
                return ResourceManager.GetString("CrlSign", resourceCulture);
            }
        }
        
        public static string DataEncipherment {
            get {
                return ResourceManager.GetString("DataEncipherment", resourceCulture);
            }
        }
        
        public static string DecipherOnly {
            get {
                return ResourceManager.GetString("DecipherOnly", resourceCulture);
            }
        }
        
        public static string DigitalSignature {
            get {
                return ResourceManager.GetString("DigitalSignature", resourceCulture);
            }
        }
        
        public static string Dlg_CrlFilesFilter {
            get {
                return ResourceManager.GetString("Dlg_CrlFilesFilter", resourceCulture);
            }
        }
        
        public static string Dlg_EncryptedFilesFilter {
            get {
                return ResourceManager.GetString("Dlg_EncryptedFilesFilter", resourceCulture);
            }
        }
        
        public static string Dlg_KeyFile {
            get {
                return ResourceManager.GetString("Dlg_KeyFile", resourceCulture);
            }
        }
        
        public static string Dlg_KeyFilesFilter {
            get {
                return ResourceManager.GetString("Dlg_KeyFilesFilter", resourceCulture);
            }
        }
        
        public static string Dlg_SelectCrls {
            get {
                return ResourceManager.GetString("Dlg_SelectCrls", resourceCulture);
            }
        }
        
        public static string Dlg_SelectEncryptedFiles {
            get {
                return ResourceManager.GetString("Dlg_SelectEncryptedFiles", resourceCulture);
            }
        }
        
        public static string Dlg_SelectFilesToEncrypt {
            get {
                return ResourceManager.GetString("Dlg_SelectFilesToEncrypt", resourceCulture);
            }
        }
        
        public static string Dlg_SelectFilesToSign {
            get {
                return ResourceManager.GetString("Dlg_SelectFilesToSign", resourceCulture);
            }
        }
        
        public static string Dlg_SelectFileToVerify {
            get {
                return ResourceManager.GetString("Dlg_SelectFileToVerify", resourceCulture);
            }
        }
        
        public static string Dlg_SignedFilesFilter {
            get {
                return ResourceManager.GetString("Dlg_SignedFilesFilter", resourceCulture);
            }
        }
        
        public static string DRFO {
            get {
                return ResourceManager.GetString("DRFO", resourceCulture);
            }
        }
        
        public static string EDDR {
            get {
                return ResourceManager.GetString("EDDR", resourceCulture);
            }
        }
        
        public static string EDRPOU {
            get {
                return ResourceManager.GetString("EDRPOU", resourceCulture);
            }
        }
        
        public static string EkuCmp {
            get {
                return ResourceManager.GetString("EkuCmp", resourceCulture);
            }
        }
        
        public static string EkuOcspSigning {
            get {
                return ResourceManager.GetString("EkuOcspSigning", resourceCulture);
            }
        }
        
        public static string EkuTspSigning {
            get {
                return ResourceManager.GetString("EkuTspSigning", resourceCulture);
            }
        }
        
        public static string EncipherOnly {
            get {
                return ResourceManager.GetString("EncipherOnly", resourceCulture);
            }
        }
        
        public static string Encrypt_AlgoGost {
            get {
                return ResourceManager.GetString("Encrypt_AlgoGost", resourceCulture);
            }
        }
        
        public static string Encrypt_AlgoKalyna {
            get {
                return ResourceManager.GetString("Encrypt_AlgoKalyna", resourceCulture);
            }
        }
        
        public static string Encrypt_AlgoLabel {
            get {
                return ResourceManager.GetString("Encrypt_AlgoLabel", resourceCulture);
            }
        }
        
        public static string Encrypt_BtnEncrypt {
            get {
                return ResourceManager.GetString("Encrypt_BtnEncrypt", resourceCulture);
            }
        }
        
        public static string Encrypt_ColStatus {
            get {
                return ResourceManager.GetString("Encrypt_ColStatus", resourceCulture);
            }
        }
        
        public static string Encrypt_StatusDone {
            get {
                return ResourceManager.GetString("Encrypt_StatusDone", resourceCulture);
            }
        }
        
        public static string Encrypt_Title {
            get {
                return ResourceManager.GetString("Encrypt_Title", resourceCulture);
            }
        }
        
        public static string ExtendedKeyUsage {
            get {
                return ResourceManager.GetString("ExtendedKeyUsage", resourceCulture);
            }
        }
        
        public static string FreshestCRL {
            get {
                return ResourceManager.GetString("FreshestCRL", resourceCulture);
            }
        }
        
        public static string Issuer {
            get {
                return ResourceManager.GetString("Issuer", resourceCulture);
            }
        }
        
        public static string IssuerKeyId {
            get {
                return ResourceManager.GetString("IssuerKeyId", resourceCulture);
            }
        }
        
        public static string KeyAgreement {
            get {
                return ResourceManager.GetString("KeyAgreement", resourceCulture);
            }
        }
        
        public static string KeyCertSign {
            get {
                return ResourceManager.GetString("KeyCertSign", resourceCulture);
            }
        }
        
        public static string KeyEncipherment {
            get {
                return ResourceManager.GetString("KeyEncipherment", resourceCulture);
            }
        }
        
        public static string KeyGen_DstuKepParams {
            get {
                return ResourceManager.GetString("KeyGen_DstuKepParams", resourceCulture);
            }
        }
        
        public static string KeyGen_DstuSignParams {
            get {
                return ResourceManager.GetString("KeyGen_DstuSignParams", resourceCulture);
            }
        }
        
        public static string KeyGen_EcdsaParams {
            get {
                return ResourceManager.GetString("KeyGen_EcdsaParams", resourceCulture);
            }
        }
        
        public static string KeyGen_Generate {
            get {
                return ResourceManager.GetString("KeyGen_Generate", resourceCulture);
            }
        }
        
        public static string KeyGen_RsaParams {
            get {
                return ResourceManager.GetString("KeyGen_RsaParams", resourceCulture);
            }
        }
        
        public static string KeyGen_Scenario {
            get {
                return ResourceManager.GetString("KeyGen_Scenario", resourceCulture);
            }
        }
        
        public static string KeyGen_Scenario_DstuKepOnly {
            get {
                return ResourceManager.GetString("KeyGen_Scenario_DstuKepOnly", resourceCulture);
            }
        }
        
        public static string KeyGen_Scenario_DstuSignAndKep {
            get {
                return ResourceManager.GetString("KeyGen_Scenario_DstuSignAndKep", resourceCulture);
            }
        }
        
        public static string KeyGen_Scenario_DstuSignOnly {
            get {
                return ResourceManager.GetString("KeyGen_Scenario_DstuSignOnly", resourceCulture);
            }
        }
        
        public static string KeyGen_Scenario_EcdsaSignOnly {
            get {
                return ResourceManager.GetString("KeyGen_Scenario_EcdsaSignOnly", resourceCulture);
            }
        }
        
        public static string KeyGen_Scenario_RsaSignOnly {
            get {
                return ResourceManager.GetString("KeyGen_Scenario_RsaSignOnly", resourceCulture);
            }
        }
        
        public static string KeyGen_Title {
            get {
                return ResourceManager.GetString("KeyGen_Title", resourceCulture);
            }
        }
        
        public static string KeyParam_M233_PB {
            get {
                return ResourceManager.GetString("KeyParam_M233_PB", resourceCulture);
            }
        }
        
        public static string KeyParam_M257_PB {
            get {
                return ResourceManager.GetString("KeyParam_M257_PB", resourceCulture);
            }
        }
        
        public static string KeyParam_M307_PB {
            get {
                return ResourceManager.GetString("KeyParam_M307_PB", resourceCulture);
            }
        }
        
        public static string KeyParam_M367_PB {
            get {
                return ResourceManager.GetString("KeyParam_M367_PB", resourceCulture);
            }
        }
        
        public static string KeyParam_M431_PB {
            get {
                return ResourceManager.GetString("KeyParam_M431_PB", resourceCulture);
            }
        }
        
        public static string KeyParam_P256 {
            get {
                return ResourceManager.GetString("KeyParam_P256", resourceCulture);
            }
        }
        
        public static string KeyParam_P384 {
            get {
                return ResourceManager.GetString("KeyParam_P384", resourceCulture);
            }
        }
        
        public static string KeyParam_P521 {
            get {
                return ResourceManager.GetString("KeyParam_P521", resourceCulture);
            }
        }
        
        public static string KeyParam_RSA1024 {
            get {
                return ResourceManager.GetString("KeyParam_RSA1024", resourceCulture);
            }
        }
        
        public static string KeyParam_RSA1536 {
            get {
                return ResourceManager.GetString("KeyParam_RSA1536", resourceCulture);
            }
        }
        
        public static string KeyParam_RSA2048 {
            get {
                return ResourceManager.GetString("KeyParam_RSA2048", resourceCulture);
            }
        }
        
        public static string KeyParam_RSA3072 {
            get {
                return ResourceManager.GetString("KeyParam_RSA3072", resourceCulture);
            }
        }
        
        public static string KeyParam_RSA4096 {
            get {
                return ResourceManager.GetString("KeyParam_RSA4096", resourceCulture);
            }
        }
        
        public static string KeyParam_Unsupported {
            get {
                return ResourceManager.GetString("KeyParam_Unsupported", resourceCulture);
            }
        }
        
        public static string KeysWindow_BtnClose {
            get {
                return ResourceManager.GetString("KeysWindow_BtnClose", resourceCulture);
            }
        }
        
        public static string KeysWindow_BtnDestroy {
            get {
                return ResourceManager.GetString("KeysWindow_BtnDestroy", resourceCulture);
            }
        }
        
        public static string KeysWindow_BtnSelect {
            get {
                return ResourceManager.GetString("KeysWindow_BtnSelect", resourceCulture);
            }
        }
        
        public static string KeysWindow_ColAlgorithm {
            get {
                return ResourceManager.GetString("KeysWindow_ColAlgorithm", resourceCulture);
            }
        }
        
        public static string KeysWindow_ColIdentifier {
            get {
                return ResourceManager.GetString("KeysWindow_ColIdentifier", resourceCulture);
            }
        }
        
        public static string KeysWindow_ColIdentifier2 {
            get {
                return ResourceManager.GetString("KeysWindow_ColIdentifier2", resourceCulture);
            }
        }
        
        public static string KeysWindow_ColOwner {
            get {
                return ResourceManager.GetString("KeysWindow_ColOwner", resourceCulture);
            }
        }
        
        public static string KeysWindow_ColPurpose {
            get {
                return ResourceManager.GetString("KeysWindow_ColPurpose", resourceCulture);
            }
        }
        
        public static string KeysWindow_ColValidUntil {
            get {
                return ResourceManager.GetString("KeysWindow_ColValidUntil", resourceCulture);
            }
        }
        
        public static string KeysWindow_ConfirmDelete {
            get {
                return ResourceManager.GetString("KeysWindow_ConfirmDelete", resourceCulture);
            }
        }
        
        public static string KeysWindow_Label {
            get {
                return ResourceManager.GetString("KeysWindow_Label", resourceCulture);
            }
        }
        
        public static string KeysWindow_TitleSelect {
            get {
                return ResourceManager.GetString("KeysWindow_TitleSelect", resourceCulture);
            }
        }
        
        public static string KeysWindow_TitleView {
            get {
                return ResourceManager.GetString("KeysWindow_TitleView", resourceCulture);
            }
        }
        
        public static string KeyUsage {
            get {
                return ResourceManager.GetString("KeyUsage", resourceCulture);
            }
        }
        
        public static string Main_About {
            get {
                return ResourceManager.GetString("Main_About", resourceCulture);
            }
        }
        
        public static string Main_BasicOperations {
            get {
                return ResourceManager.GetString("Main_BasicOperations", resourceCulture);
            }
        }
        
        public static string Main_Certificates {
            get {
                return ResourceManager.GetString("Main_Certificates", resourceCulture);
            }
        }
        
        public static string Main_CertsAndCrls {
            get {
                return ResourceManager.GetString("Main_CertsAndCrls", resourceCulture);
            }
        }
        
        public static string Main_CertsOnComputer {
            get {
                return ResourceManager.GetString("Main_CertsOnComputer", resourceCulture);
            }
        }
        
        public static string Main_CertsOnStorage {
            get {
                return ResourceManager.GetString("Main_CertsOnStorage", resourceCulture);
            }
        }
        
        public static string Main_ChangePassword {
            get {
                return ResourceManager.GetString("Main_ChangePassword", resourceCulture);
            }
        }
        
        public static string Main_CreateCsr {
            get {
                return ResourceManager.GetString("Main_CreateCsr", resourceCulture);
            }
        }
        
        public static string Main_Crls {
            get {
                return ResourceManager.GetString("Main_Crls", resourceCulture);
            }
        }
        
        public static string Main_DecryptFiles {
            get {
                return ResourceManager.GetString("Main_DecryptFiles", resourceCulture);
            }
        }
        
        public static string Main_EncryptFiles {
            get {
                return ResourceManager.GetString("Main_EncryptFiles", resourceCulture);
            }
        }
        
        public static string Main_Exit {
            get {
                return ResourceManager.GetString("Main_Exit", resourceCulture);
            }
        }
        
        public static string Main_GenerateKeys {
            get {
                return ResourceManager.GetString("Main_GenerateKeys", resourceCulture);
            }
        }
        
        public static string Main_Help {
            get {
                return ResourceManager.GetString("Main_Help", resourceCulture);
            }
        }
        
        public static string Main_KeyOperations {
            get {
                return ResourceManager.GetString("Main_KeyOperations", resourceCulture);
            }
        }
        
        public static string Main_Settings {
            get {
                return ResourceManager.GetString("Main_Settings", resourceCulture);
            }
        }
        
        public static string Main_SignFiles {
            get {
                return ResourceManager.GetString("Main_SignFiles", resourceCulture);
            }
        }
        
        public static string Main_VerifySign {
            get {
                return ResourceManager.GetString("Main_VerifySign", resourceCulture);
            }
        }
        
        public static string Main_ViewKeys {
            get {
                return ResourceManager.GetString("Main_ViewKeys", resourceCulture);
            }
        }
        
        public static string Msg_CryptoLibError {
            get {
                return ResourceManager.GetString("Msg_CryptoLibError", resourceCulture);
            }
        }
        
        public static string Msg_DecryptionNotDone {
            get {
                return ResourceManager.GetString("Msg_DecryptionNotDone", resourceCulture);
            }
        }
        
        public static string Msg_DecryptionPartial {
            get {
                return ResourceManager.GetString("Msg_DecryptionPartial", resourceCulture);
            }
        }
        
        public static string Msg_DecryptionSuccess {
            get {
                return ResourceManager.GetString("Msg_DecryptionSuccess", resourceCulture);
            }
        }
        
        public static string Msg_EncryptionSuccess {
            get {
                return ResourceManager.GetString("Msg_EncryptionSuccess", resourceCulture);
            }
        }
        
        public static string Msg_Error {
            get {
                return ResourceManager.GetString("Msg_Error", resourceCulture);
            }
        }
        
        public static string Msg_FileNotDecrypted {
            get {
                return ResourceManager.GetString("Msg_FileNotDecrypted", resourceCulture);
            }
        }
        
        public static string Msg_NoDecryptCerts {
            get {
                return ResourceManager.GetString("Msg_NoDecryptCerts", resourceCulture);
            }
        }
        
        public static string Msg_NoDomain {
            get {
                return ResourceManager.GetString("Msg_NoDomain", resourceCulture);
            }
        }
        
        public static string Msg_NoKeysWithoutCerts {
            get {
                return ResourceManager.GetString("Msg_NoKeysWithoutCerts", resourceCulture);
            }
        }
        
        public static string Msg_NoSignCerts {
            get {
                return ResourceManager.GetString("Msg_NoSignCerts", resourceCulture);
            }
        }
        
        public static string Msg_Notification {
            get {
                return ResourceManager.GetString("Msg_Notification", resourceCulture);
            }
        }
        
        public static string Msg_NotTrustedDomain {
            get {
                return ResourceManager.GetString("Msg_NotTrustedDomain", resourceCulture);
            }
        }
        
        public static string Msg_SelectRecipientCerts {
            get {
                return ResourceManager.GetString("Msg_SelectRecipientCerts", resourceCulture);
            }
        }
        
        public static string Msg_SelectSignCert {
            get {
                return ResourceManager.GetString("Msg_SelectSignCert", resourceCulture);
            }
        }
        
        public static string Msg_SignKeyNotSelected {
            get {
                return ResourceManager.GetString("Msg_SignKeyNotSelected", resourceCulture);
            }
        }
        
        public static string Msg_SignSuccess {
            get {
                return ResourceManager.GetString("Msg_SignSuccess", resourceCulture);
            }
        }
        
        public static string Msg_VerifySignError {
            get {
                return ResourceManager.GetString("Msg_VerifySignError", resourceCulture);
            }
        }
        
        public static string Msg_Warning {
            get {
                return ResourceManager.GetString("Msg_Warning", resourceCulture);
            }
        }
        
        public static string Msg_WrongPasswordOrCorrupted {
            get {
                return ResourceManager.GetString("Msg_WrongPasswordOrCorrupted", resourceCulture);
            }
        }
        
        public static string NBU {
            get {
                return ResourceManager.GetString("NBU", resourceCulture);
            }
        }
        
        public static string NonRepudiation {
            get {
                return ResourceManager.GetString("NonRepudiation", resourceCulture);
            }
        }
        
        public static string NotAfter {
            get {
                return ResourceManager.GetString("NotAfter", resourceCulture);
            }
        }
        
        public static string NotBefore {
            get {
                return ResourceManager.GetString("NotBefore", resourceCulture);
            }
        }
        
        public static string OcspAccessInfo {
            get {
                return ResourceManager.GetString("OcspAccessInfo", resourceCulture);
            }
        }
        
        public static string Params_CertsCache {
            get {
                return ResourceManager.GetString("Params_CertsCache", resourceCulture);
            }
        }
        
        public static string Params_CmpServers {
            get {
                return ResourceManager.GetString("Params_CmpServers", resourceCulture);
            }
        }
        
        public static string Params_CrlsCache {
            get {
                return ResourceManager.GetString("Params_CrlsCache", resourceCulture);
            }
        }
        
        public static string Params_LangDisplayEn {
            get {
                return ResourceManager.GetString("Params_LangDisplayEn", resourceCulture);
            }
        }
        
        public static string Params_LangDisplayUk {
            get {
                return ResourceManager.GetString("Params_LangDisplayUk", resourceCulture);
            }
        }
        
        public static string Params_Language {
            get {
                return ResourceManager.GetString("Params_Language", resourceCulture);
            }
        }
        
        public static string Params_Offline {
            get {
                return ResourceManager.GetString("Params_Offline", resourceCulture);
            }
        }
        
        public static string Params_Save {
            get {
                return ResourceManager.GetString("Params_Save", resourceCulture);
            }
        }
        
        public static string Params_SearchCertsByCmp {
            get {
                return ResourceManager.GetString("Params_SearchCertsByCmp", resourceCulture);
            }
        }
        
        public static string Params_SkipCertValidationBeforeSign {
            get {
                return ResourceManager.GetString("Params_SkipCertValidationBeforeSign", resourceCulture);
            }
        }
        
        public static string Params_SkipUpdateCheck {
            get {
                return ResourceManager.GetString("Params_SkipUpdateCheck", resourceCulture);
            }
        }
        
        public static string Params_Theme {
            get {
                return ResourceManager.GetString("Params_Theme", resourceCulture);
            }
        }
        
        public static string Params_ThemeDisplayDark {
            get {
                return ResourceManager.GetString("Params_ThemeDisplayDark", resourceCulture);
            }
        }
        
        public static string Params_ThemeDisplayLight {
            get {
                return ResourceManager.GetString("Params_ThemeDisplayLight", resourceCulture);
            }
        }
        
        public static string Params_Title {
            get {
                return ResourceManager.GetString("Params_Title", resourceCulture);
            }
        }
        
        public static string Params_TrustedSites {
            get {
                return ResourceManager.GetString("Params_TrustedSites", resourceCulture);
            }
        }
        
        public static string Params_UseDeltaCrl {
            get {
                return ResourceManager.GetString("Params_UseDeltaCrl", resourceCulture);
            }
        }
        
        public static string Params_ValidateByCrlOnly {
            get {
                return ResourceManager.GetString("Params_ValidateByCrlOnly", resourceCulture);
            }
        }
        
        public static string PathLenConstraint {
            get {
                return ResourceManager.GetString("PathLenConstraint", resourceCulture);
            }
        }
        
        public static string PublicKey {
            get {
                return ResourceManager.GetString("PublicKey", resourceCulture);
            }
        }
        
        public static string PublicKeyLength {
            get {
                return ResourceManager.GetString("PublicKeyLength", resourceCulture);
            }
        }
        
        public static string PublicKeyParameters {
            get {
                return ResourceManager.GetString("PublicKeyParameters", resourceCulture);
            }
        }
        
        public static string PublicKeyType {
            get {
                return ResourceManager.GetString("PublicKeyType", resourceCulture);
            }
        }
        
        public static string Qscd {
            get {
                return ResourceManager.GetString("Qscd", resourceCulture);
            }
        }
        
        public static string Qualified {
            get {
                return ResourceManager.GetString("Qualified", resourceCulture);
            }
        }
        
        public static string QualifiedOld {
            get {
                return ResourceManager.GetString("QualifiedOld", resourceCulture);
            }
        }
        
        public static string QualifiedStatementInfo {
            get {
                return ResourceManager.GetString("QualifiedStatementInfo", resourceCulture);
            }
        }
        
        public static string SaveCsr_BtnBrowse {
            get {
                return ResourceManager.GetString("SaveCsr_BtnBrowse", resourceCulture);
            }
        }
        
        public static string SaveCsr_Directory {
            get {
                return ResourceManager.GetString("SaveCsr_Directory", resourceCulture);
            }
        }
        
        public static string SaveCsr_DlgTitle {
            get {
                return ResourceManager.GetString("SaveCsr_DlgTitle", resourceCulture);
            }
        }
        
        public static string SaveCsr_KepFile {
            get {
                return ResourceManager.GetString("SaveCsr_KepFile", resourceCulture);
            }
        }
        
        public static string SaveCsr_KepKeyId {
            get {
                return ResourceManager.GetString("SaveCsr_KepKeyId", resourceCulture);
            }
        }
        
        public static string SaveCsr_SaveAsZip {
            get {
                return ResourceManager.GetString("SaveCsr_SaveAsZip", resourceCulture);
            }
        }
        
        public static string SaveCsr_SignFile {
            get {
                return ResourceManager.GetString("SaveCsr_SignFile", resourceCulture);
            }
        }
        
        public static string SaveCsr_SignKeyId {
            get {
                return ResourceManager.GetString("SaveCsr_SignKeyId", resourceCulture);
            }
        }
        
        public static string SaveCsr_Title {
            get {
                return ResourceManager.GetString("SaveCsr_Title", resourceCulture);
            }
        }
        
        public static string SerialNumber {
            get {
                return ResourceManager.GetString("SerialNumber", resourceCulture);
            }
        }
        
        public static string SigDetails_BtnSaveProtocol {
            get {
                return ResourceManager.GetString("SigDetails_BtnSaveProtocol", resourceCulture);
            }
        }
        
        public static string SigDetails_CaptionMultiple {
            get {
                return ResourceManager.GetString("SigDetails_CaptionMultiple", resourceCulture);
            }
        }
        
        public static string SigDetails_CaptionSingle {
            get {
                return ResourceManager.GetString("SigDetails_CaptionSingle", resourceCulture);
            }
        }
        
        public static string SigDetails_CertDataError {
            get {
                return ResourceManager.GetString("SigDetails_CertDataError", resourceCulture);
            }
        }
        
        public static string SigDetails_CertStatusIndeterminate {
            get {
                return ResourceManager.GetString("SigDetails_CertStatusIndeterminate", resourceCulture);
            }
        }
        
        public static string SigDetails_CertStatusNotValid {
            get {
                return ResourceManager.GetString("SigDetails_CertStatusNotValid", resourceCulture);
            }
        }
        
        public static string SigDetails_CertStatusValid {
            get {
                return ResourceManager.GetString("SigDetails_CertStatusValid", resourceCulture);
            }
        }
        
        public static string SigDetails_CertType {
            get {
                return ResourceManager.GetString("SigDetails_CertType", resourceCulture);
            }
        }
        
        public static string SigDetails_DlgSaveTitle {
            get {
                return ResourceManager.GetString("SigDetails_DlgSaveTitle", resourceCulture);
            }
        }
        
        public static string SigDetails_DlgTextFilesFilter {
            get {
                return ResourceManager.GetString("SigDetails_DlgTextFilesFilter", resourceCulture);
            }
        }
        
        public static string SigDetails_MissingCertEntity {
            get {
                return ResourceManager.GetString("SigDetails_MissingCertEntity", resourceCulture);
            }
        }
        
        public static string SigDetails_MissingCertKeyId {
            get {
                return ResourceManager.GetString("SigDetails_MissingCertKeyId", resourceCulture);
            }
        }
        
        public static string SigDetails_MissingCerts {
            get {
                return ResourceManager.GetString("SigDetails_MissingCerts", resourceCulture);
            }
        }
        
        public static string SigDetails_MissingCertSerial {
            get {
                return ResourceManager.GetString("SigDetails_MissingCertSerial", resourceCulture);
            }
        }
        
        public static string SigDetails_MissingCrls {
            get {
                return ResourceManager.GetString("SigDetails_MissingCrls", resourceCulture);
            }
        }
        
        public static string SigDetails_MissingCrlIssuer {
            get {
                return ResourceManager.GetString("SigDetails_MissingCrlIssuer", resourceCulture);
            }
        }
        
        public static string SigDetails_MissingCrlUrl {
            get {
                return ResourceManager.GetString("SigDetails_MissingCrlUrl", resourceCulture);
            }
        }
        
        public static string SigDetails_SignatureFormat {
            get {
                return ResourceManager.GetString("SigDetails_SignatureFormat", resourceCulture);
            }
        }
        
        public static string SigDetails_SignatureTS {
            get {
                return ResourceManager.GetString("SigDetails_SignatureTS", resourceCulture);
            }
        }
        
        public static string SigDetails_SignatureTSInvalid {
            get {
                return ResourceManager.GetString("SigDetails_SignatureTSInvalid", resourceCulture);
            }
        }
        
        public static string SigDetails_SignatureTSMissing {
            get {
                return ResourceManager.GetString("SigDetails_SignatureTSMissing", resourceCulture);
            }
        }
        
        public static string SigDetails_SignatureValid {
            get {
                return ResourceManager.GetString("SigDetails_SignatureValid", resourceCulture);
            }
        }
        
        public static string SigDetails_SignerCA {
            get {
                return ResourceManager.GetString("SigDetails_SignerCA", resourceCulture);
            }
        }
        
        public static string SigDetails_SignerCertSerial {
            get {
                return ResourceManager.GetString("SigDetails_SignerCertSerial", resourceCulture);
            }
        }
        
        public static string SigDetails_SignerCN {
            get {
                return ResourceManager.GetString("SigDetails_SignerCN", resourceCulture);
            }
        }
        
        public static string SigDetails_SignerData {
            get {
                return ResourceManager.GetString("SigDetails_SignerData", resourceCulture);
            }
        }
        
        public static string SigDetails_SignerDRFO {
            get {
                return ResourceManager.GetString("SigDetails_SignerDRFO", resourceCulture);
            }
        }
        
        public static string SigDetails_SignerEDRPOU {
            get {
                return ResourceManager.GetString("SigDetails_SignerEDRPOU", resourceCulture);
            }
        }
        
        public static string SigDetails_SignerOrg {
            get {
                return ResourceManager.GetString("SigDetails_SignerOrg", resourceCulture);
            }
        }
        
        public static string SigDetails_SignerTitle {
            get {
                return ResourceManager.GetString("SigDetails_SignerTitle", resourceCulture);
            }
        }
        
        public static string SigDetails_SignType {
            get {
                return ResourceManager.GetString("SigDetails_SignType", resourceCulture);
            }
        }
        
        public static string SigDetails_StatusIndeterminate {
            get {
                return ResourceManager.GetString("SigDetails_StatusIndeterminate", resourceCulture);
            }
        }
        
        public static string SigDetails_StatusInvalid {
            get {
                return ResourceManager.GetString("SigDetails_StatusInvalid", resourceCulture);
            }
        }
        
        public static string SigDetails_StatusNotValid {
            get {
                return ResourceManager.GetString("SigDetails_StatusNotValid", resourceCulture);
            }
        }
        
        public static string SigDetails_StatusUntrustedRoot {
            get {
                return ResourceManager.GetString("SigDetails_StatusUntrustedRoot", resourceCulture);
            }
        }
        
        public static string SigDetails_StatusValid {
            get {
                return ResourceManager.GetString("SigDetails_StatusValid", resourceCulture);
            }
        }
        
        public static string SigDetails_StorageType {
            get {
                return ResourceManager.GetString("SigDetails_StorageType", resourceCulture);
            }
        }
        
        public static string SigDetails_StorageUnprotected {
            get {
                return ResourceManager.GetString("SigDetails_StorageUnprotected", resourceCulture);
            }
        }
        
        public static string SigDetails_UntrustedRootWarning {
            get {
                return ResourceManager.GetString("SigDetails_UntrustedRootWarning", resourceCulture);
            }
        }
        
        public static string SigDetails_VerificationTime {
            get {
                return ResourceManager.GetString("SigDetails_VerificationTime", resourceCulture);
            }
        }
        
        public static string Sign_Algorithm {
            get {
                return ResourceManager.GetString("Sign_Algorithm", resourceCulture);
            }
        }
        
        public static string Sign_Ca {
            get {
                return ResourceManager.GetString("Sign_Ca", resourceCulture);
            }
        }
        
        public static string Sign_CertInfo {
            get {
                return ResourceManager.GetString("Sign_CertInfo", resourceCulture);
            }
        }
        
        public static string Sign_ColStatus {
            get {
                return ResourceManager.GetString("Sign_ColStatus", resourceCulture);
            }
        }
        
        public static string Sign_DetachedSign {
            get {
                return ResourceManager.GetString("Sign_DetachedSign", resourceCulture);
            }
        }
        
        public static string Sign_Format {
            get {
                return ResourceManager.GetString("Sign_Format", resourceCulture);
            }
        }
        
        public static string Sign_HeaderFile {
            get {
                return ResourceManager.GetString("Sign_HeaderFile", resourceCulture);
            }
        }
        
        public static string Sign_HeaderPath {
            get {
                return ResourceManager.GetString("Sign_HeaderPath", resourceCulture);
            }
        }
        
        public static string Sign_HeaderSize {
            get {
                return ResourceManager.GetString("Sign_HeaderSize", resourceCulture);
            }
        }
        
        public static string Sign_IncludeCert {
            get {
                return ResourceManager.GetString("Sign_IncludeCert", resourceCulture);
            }
        }
        
        public static string Sign_Key {
            get {
                return ResourceManager.GetString("Sign_Key", resourceCulture);
            }
        }
        
        public static string Sign_Organization {
            get {
                return ResourceManager.GetString("Sign_Organization", resourceCulture);
            }
        }
        
        public static string Sign_Owner {
            get {
                return ResourceManager.GetString("Sign_Owner", resourceCulture);
            }
        }
        
        public static string Sign_StatusNotSigned {
            get {
                return ResourceManager.GetString("Sign_StatusNotSigned", resourceCulture);
            }
        }
        
        public static string Sign_StatusSigned {
            get {
                return ResourceManager.GetString("Sign_StatusSigned", resourceCulture);
            }
        }
        
        public static string Sign_StatusSignedByYou {
            get {
                return ResourceManager.GetString("Sign_StatusSignedByYou", resourceCulture);
            }
        }
        
        public static string Sign_StatusTooBig {
            get {
                return ResourceManager.GetString("Sign_StatusTooBig", resourceCulture);
            }
        }
        
        public static string Sign_Title {
            get {
                return ResourceManager.GetString("Sign_Title", resourceCulture);
            }
        }
        
        public static string SignAlgo {
            get {
                return ResourceManager.GetString("SignAlgo", resourceCulture);
            }
        }
        
        public static string SPMF {
            get {
                return ResourceManager.GetString("SPMF", resourceCulture);
            }
        }
        
        public static string Storage_AttemptsLeft {
            get {
                return ResourceManager.GetString("Storage_AttemptsLeft", resourceCulture);
            }
        }
        
        public static string Storage_FewAttemptsLeft {
            get {
                return ResourceManager.GetString("Storage_FewAttemptsLeft", resourceCulture);
            }
        }
        
        public static string Storage_HeaderModel {
            get {
                return ResourceManager.GetString("Storage_HeaderModel", resourceCulture);
            }
        }
        
        public static string Storage_HeaderName {
            get {
                return ResourceManager.GetString("Storage_HeaderName", resourceCulture);
            }
        }
        
        public static string Storage_HeaderNumber {
            get {
                return ResourceManager.GetString("Storage_HeaderNumber", resourceCulture);
            }
        }
        
        public static string Storage_KeyInFile {
            get {
                return ResourceManager.GetString("Storage_KeyInFile", resourceCulture);
            }
        }
        
        public static string Storage_LastAttempt {
            get {
                return ResourceManager.GetString("Storage_LastAttempt", resourceCulture);
            }
        }
        
        public static string Storage_Locked {
            get {
                return ResourceManager.GetString("Storage_Locked", resourceCulture);
            }
        }
        
        public static string Storage_Password {
            get {
                return ResourceManager.GetString("Storage_Password", resourceCulture);
            }
        }
        
        public static string Storage_PasswordChangeRequired {
            get {
                return ResourceManager.GetString("Storage_PasswordChangeRequired", resourceCulture);
            }
        }
        
        public static string Storage_PasswordWatermark {
            get {
                return ResourceManager.GetString("Storage_PasswordWatermark", resourceCulture);
            }
        }
        
        public static string Storage_Title {
            get {
                return ResourceManager.GetString("Storage_Title", resourceCulture);
            }
        }
        
        public static string Subject {
            get {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }
        
        public static string SubjectAltName {
            get {
                return ResourceManager.GetString("SubjectAltName", resourceCulture);
            }
        }
        
        public static string SubjectKeyId {
            get {
                return ResourceManager.GetString("SubjectKeyId", resourceCulture);
            }
        }
        
        public static string SubjectType {
            get {
                return ResourceManager.GetString("SubjectType", resourceCulture);
            }
        }
        
        public static string SubjectTypeCa {
            get {
                return ResourceManager.GetString("SubjectTypeCa", resourceCulture);
            }
        }
        
        public static string SubjectTypeEndEntity {
            get {
                return ResourceManager.GetString("SubjectTypeEndEntity", resourceCulture);
            }
        }
        
        public static string Update_Available {
            get {
                return ResourceManager.GetString("Update_Available", resourceCulture);
            }
        }
        
        public static string Update_Critical {
            get {
                return ResourceManager.GetString("Update_Critical", resourceCulture);
            }
        }
        
        public static string Update_NewVersion {
            get {
                return ResourceManager.GetString("Update_NewVersion", resourceCulture);
            }
        }
        
        public static string Update_OpenDownloadPage {
            get {
                return ResourceManager.GetString("Update_OpenDownloadPage", resourceCulture);
            }
        }
        
        public static string VerifyResult_BtnView {
            get {
                return ResourceManager.GetString("VerifyResult_BtnView", resourceCulture);
            }
        }
        
        public static string VerifyResult_ColFormat {
            get {
                return ResourceManager.GetString("VerifyResult_ColFormat", resourceCulture);
            }
        }
        
        public static string VerifyResult_ColSigner {
            get {
                return ResourceManager.GetString("VerifyResult_ColSigner", resourceCulture);
            }
        }
        
        public static string VerifyResult_ColStatus {
            get {
                return ResourceManager.GetString("VerifyResult_ColStatus", resourceCulture);
            }
        }
        
        public static string VerifyResult_ColTime {
            get {
                return ResourceManager.GetString("VerifyResult_ColTime", resourceCulture);
            }
        }
        
        public static string VerifyResult_Title {
            get {
                return ResourceManager.GetString("VerifyResult_Title", resourceCulture);
            }
        }
        
        public static string VerifyResult_UnknownSigner {
            get {
                return ResourceManager.GetString("VerifyResult_UnknownSigner", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
    }
}
