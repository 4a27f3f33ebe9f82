/*
 * Holds the license terms as a company code, a player count and an edition string, all set by the
 * constructor and changeable through properties; unlike the other records here, it has no XML
 * rendering.
 */
namespace com.bramero.objects
{
    public class LicenseInfo
    {
        private int _player_num = 0;
        private string _company_code = "DY";
        private string _edition = "st";

        public LicenseInfo(string company_code,int player_num, string edition)
        {
            _company_code = company_code;
            _player_num = player_num;
            _edition = edition;
        }

        public string CompanyCode
        {
            set { _company_code = value; }
            get { return _company_code; }
        }
        
        public int PlayerNumber
        {
            set { _player_num = value; }
            get { return _player_num; }
        }

        public string EditionVersion
        {
            set { _edition = value; }
            get { return _edition; }
        }
    }
}
