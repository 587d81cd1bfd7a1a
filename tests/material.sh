#!/bin/sh
# Prüfmaterial: Test-Wurzel (dem Stand-in über FILETORRAVO_CA_DATEI vertraut), fremde Wurzel,
# Blätter mit und ohne Sperrquelle, signierte PE-Dateien, die Sperrliste der Test-Wurzel (root.crl,
# darin das Blatt «gesperrt»). Aufruf: material.sh ZIELORDNER PE-VORLAGE PORT
# (die Sperrliste steht unter http://127.0.0.1:PORT/root.crl)
set -e
mkdir -p "$1" && cd "$1"
cp "$2" roh.exe
cat > ext.cnf <<X
[cdp]
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature
extendedKeyUsage=codeSigning
crlDistributionPoints=URI:http://127.0.0.1:$3/root.crl
certificatePolicies=2.23.140.1.3
[ohne]
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature
extendedKeyUsage=codeSigning
certificatePolicies=2.23.140.1.4.1
[tsa]
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature
extendedKeyUsage=critical,timeStamping
[ca]
database=index.txt
crlnumber=crlnumber
default_md=sha256
default_crl_days=7
X
wurzel() { openssl req -x509 -newkey rsa:2048 -nodes -keyout $1.key -out $1.pem -days 3650 -subj "/CN=$2/O=Torravo Test" -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign 2>/dev/null; }
blatt() { openssl req -newkey rsa:2048 -nodes -keyout $1.key -out $1.csr -subj "/CN=$2/O=Torravo Test" 2>/dev/null
  openssl x509 -req -in $1.csr -CA $3.pem -CAkey $3.key -CAcreateserial -out $1.pem -days 825 -extfile ext.cnf -extensions $4 2>/dev/null; }
wurzel root "Torravo Test Root CA"
wurzel fremd "Fremde Wurzel"
blatt cdp "Muster Software GmbH" root cdp
blatt ohne "Beispiel Entwickler" root ohne
blatt fremdblatt "Angebliche Firma" fremd ohne
blatt tsa "Torravo Test TSA" root tsa
blatt gesperrt "Gesperrte Firma" root cdp
: > index.txt; echo 01 > crlnumber
openssl ca -config ext.cnf -name ca -cert root.pem -keyfile root.key -revoke gesperrt.pem -crl_reason keyCompromise 2>/dev/null
openssl ca -config ext.cnf -name ca -cert root.pem -keyfile root.key -gencrl -out root.crl.pem 2>/dev/null
openssl crl -in root.crl.pem -outform DER -out root.crl
sign() { osslsigncode sign -certs $1.pem -key $1.key -h sha256 $4 -in ${3:-roh.exe} -out $2 >/dev/null; }
sign cdp signiert.exe
sign gesperrt gesperrt.exe
sign ohne signiert_ohne.exe
sign fremdblatt fremd.exe
sign cdp zeit.exe "" "-TSA-certs tsa.pem -TSA-key tsa.key -TSA-time $(date +%s)"
osslsigncode sign -certs ohne.pem -key ohne.key -h sha1 -in roh.exe -out sha1.exe >/dev/null
osslsigncode sign -certs cdp.pem -key cdp.key -h sha256 -nest -in sha1.exe -out doppelt.exe >/dev/null
cp signiert.exe veraendert.exe
printf 'X' | dd of=veraendert.exe bs=1 seek=4096 conv=notrunc 2>/dev/null
printf 'Nur ein Text.\n' > text.txt
