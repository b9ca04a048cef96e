/*
 * Decrypts a SAT private key file, an encrypted PKCS#8 structure in DER, with its password and
 * signs text as SHA-256 with RSA, returning base64. cargarLlave must succeed before
 * sellarCadenaSha256, and both report failures only through MensajeDeError instead of throwing.
 */
namespace CYVEVIK.DalviNia
{
    using System;
    using System.Text;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Pkcs;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;

    /// <summary>
    /// Llave privada del SAT (archivo .key: PKCS#8 EncryptedPrivateKeyInfo en DER) con la que se
    /// sella la cadena original.
    /// </summary>
    public class LlavePrivada
    {
        /// <summary>
        /// Set only when cargarLlave decrypts successfully; a failed load leaves any earlier key in
        /// place.
        /// </summary>
        private AsymmetricKeyParameter _llave;

        public string MensajeDeError = "";

        /// <summary>
        /// Parsing and decrypting run in separate tries so a malformed file and a wrong password
        /// give different messages; a null password also ends in the wrong-password message, since
        /// ToCharArray runs inside the second try.
        /// </summary>
        public void cargarLlave(byte[] llave, string password)
        {
            MensajeDeError = "";
            EncryptedPrivateKeyInfo info;
            try
            {
                info = EncryptedPrivateKeyInfo.GetInstance(Asn1Object.FromByteArray(llave));
            }
            catch (Exception ex)
            {
                MensajeDeError = "No se pudo leer la llave privada: " + ex.Message;
                return;
            }
            try
            {
                _llave = PrivateKeyFactory.CreateKey(PrivateKeyInfoFactory.CreatePrivateKeyInfo(password.ToCharArray(), info));
            }
            catch (Exception)
            {
                MensajeDeError = "La contraseña de la llave privada es incorrecta.";
            }
        }

        /// <summary>
        /// On any failure the seal is an empty string and the reason is in MensajeDeError, which
        /// this method does not clear first.
        /// </summary>
        public string sellarCadenaSha256(string cadena)
        {
            try
            {
                ISigner firma = SignerUtilities.GetSigner("SHA256WITHRSA");
                firma.Init(true, _llave);
                byte[] bytes = Encoding.UTF8.GetBytes(cadena);
                firma.BlockUpdate(bytes, 0, bytes.Length);
                return Convert.ToBase64String(firma.GenerateSignature());
            }
            catch (Exception ex)
            {
                MensajeDeError = "No se pudo sellar la cadena original: " + ex.Message;
                return "";
            }
        }
    }
}
