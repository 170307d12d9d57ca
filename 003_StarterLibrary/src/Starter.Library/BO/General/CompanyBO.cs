/*
 * Holds one company's identity, contact and address data as plain settable properties, and each
 * string property has a matching maximum-length constant.
 */
namespace Starter.Library.BO.General
{
    internal sealed class CompanyBO
    {
        /// <summary>
        /// These limits are plain values. The setters below accept text of any length, so a limit
        /// holds only where a caller applies it.
        /// </summary>
        public const int NAME_LENGTH = 80;
        public const int DOCUMENT_LENGTH = 14;
        public const int EMAIL_LENGTH = 100;
        public const int PHONE_LENGTH = 11;
        public const int ZIPCODE_LENGTH = 8;
        public const int STREET_LENGTH = 80;
        public const int NUMBER_LENGTH = 7;
        public const int COMPLEMENT_LENGTH = 80;
        public const int DISTRICT_LENGTH = 80;
        public const int CITY_LENGTH = 80;
        public const int STATE_LENGTH = 3;
        public int Id { get; set; }
        public string Name { get; set; }
        public string Document { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// PostalCode is paired with ZIPCODE_LENGTH (8). Number is a string bounded by
        /// NUMBER_LENGTH (7), not an integer.
        /// </summary>
        public string PostalCode { get; set; }
        public string Street { get; set; }
        public string Number { get; set; }
        public string Complement { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }
}
