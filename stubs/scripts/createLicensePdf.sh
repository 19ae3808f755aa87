#!/bin/sh
# Stands in for the licence PDF command of the gateway (RouterConfiguration.CreateLicensePdfCommand,
# /bin/createLicensePdf.sh, which renders the licence page with wkhtmltopdf): writes the licence of a payment
# as a minimal one-page PDF to /app/documents/<paypalPaymentId>.pdf, where StateController.GenerateLicensePdf reads it.
# Arguments: paypalPaymentId temporaryAccessToken userId
set -eu
export LC_ALL=C
if [ $# -ne 3 ] || [ -z "$1" ] || [ -z "$2" ]; then
    echo "usage: $0 paypalPaymentId temporaryAccessToken userId" >&2
    exit 2
fi
mkdir -p /app/documents
text=$(printf 'GaldaRel Lizenz %s, Benutzer %s' "$1" "$3" | tr -d '()\\')
stream="BT /F1 14 Tf 72 760 Td ($text) Tj ET"
pdf="%PDF-1.4
"
offsets=""
for object in \
    "<< /Type /Catalog /Pages 2 0 R >>" \
    "<< /Type /Pages /Kids [3 0 R] /Count 1 >>" \
    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>" \
    "<< /Length ${#stream} >>
stream
$stream
endstream" \
    "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
do
    offsets="$offsets $(printf '%s' "$pdf" | wc -c)"
    number=$(( $(echo "$offsets" | wc -w) ))
    pdf="$pdf$number 0 obj
$object
endobj
"
done
xref=$(printf '%s' "$pdf" | wc -c)
{
    printf '%s' "$pdf"
    printf 'xref\n0 6\n0000000000 65535 f \n'
    for offset in $offsets; do printf '%010d 00000 n \n' "$offset"; done
    printf 'trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n' "$xref"
} > "/app/documents/$1.pdf"
echo "Licence PDF written to /app/documents/$1.pdf"
